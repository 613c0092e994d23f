/*
 * Keeps a rolling log of coloured report text and draws it as a translucent panel in the lower
 * left of the screen. Subjects passed to AddSubject push text through the Update overloads, which
 * word-wrap it (when a width is known) and append the lines to two parallel lists, each capped at
 * MaxListSize. Draw reads only ReverseViewList, showing RowsInReport rows from a scroll offset
 * that PageUp, PageDown, LineUp and LineDown move. The lists are emptied when a victory state
 * finishes or when a message asks for a clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.Controllers.GameStates;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Players;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.XNA.Printing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.Controllers.Reports.Observers
{
	[Serializable]
	public class GameObserver : IObserver
	{
		/// <summary>
		/// Both lists are trimmed from the front down to this many entries, so the oldest lines are
		/// dropped first.
		/// </summary>
		private const int MaxListSize = 250;
		private const int Margin = 50;

		/// <summary>
		/// Lines in arrival order, with each message's wrapped pieces in reading order; read by
		/// StringList and GetListCopy.
		/// </summary>
		protected List<ColorString> List;
		/// <summary>
		/// Holds the same lines as List, but each message's wrapped pieces are appended in reverse,
		/// because Draw stacks rows upward from the bottom.
		/// </summary>
		readonly List<ColorString> ReverseViewList;

		[NonSerialized]
		protected static Texture2D _pixel;
		[NonSerialized]
		private readonly IFontMeasurer Measurer;
		[NonSerialized]
		private readonly SpriteFont Font;
		private readonly int Width;
		private readonly int RowHeight;

		protected int m_StartRow;

		/// <summary>
		/// Skips entries whose text is null, unlike GetListCopy, which keeps them.
		/// </summary>
		protected List<string> StringList
		{
			get
			{
				var col = from s in List where s.String != null select s.String;
				return col.ToList();
			}
		}

		public int RowsInReport { get; set; }
		public int TotalReportHeight { get { return RowHeight * RowsInReport; } }
		public int ShortReportHeight { get { return RowHeight * RowsInSmallMode; } }

		public bool DisplayMe { get; set; }
		protected readonly Color BorderColor = new Color(220, 220, 220);

		public readonly int RowsInBigMode = 12;
		public readonly int RowsInSmallMode = 6;

		public GameObserver()
		{
			List = new List<ColorString>();
			ReverseViewList = new List<ColorString>();
			// Subscribes to a static event so the log is wiped once a victory state finishes.
			VictoryState.VictoryStateFinishing += VictoryStateVictoryStateFinishing;

			Font = FontManager.ReportFont;
			// The height of "X" in the report font sets the row pitch used by every height and
			// scroll calculation.
			RowHeight = (int)Font.MeasureString("X").Y;
			Measurer = new FontMeasurer(Font);
			RowsInReport = 6;
			DisplayMe = true;
		}

		void VictoryStateVictoryStateFinishing(Context context)
		{
			Clear();
		}


		public GameObserver(GraphicsDevice device)
			: this()
		{
			// Example: a 1280-pixel-wide viewport gives Width 540, and Update wraps text at 486
			// pixels; the parameterless constructor leaves Width at 0, which turns wrapping off.
			Width = device.Viewport.Width / 2 - 100;
			// Half the screen's height in rows; for example 720 / 20 / 2 = 18.
			RowsInBigMode = device.Viewport.Height / RowHeight / 2;
		}
		public GameObserver(GraphicsDevice device, Subject subject)
			: this(device)
		{
			if (subject != null)
			{
				AddSubject(subject);
			}
			RowsInBigMode = device.Viewport.Height / RowHeight / 2;
		}

		public List<string> GetListCopy()
		{
			var stringList = from s in List select s.String;
			return stringList.ToList();
		}

		public virtual void AddSubject(Subject sub)
		{
			if (sub == null) { return; }
			sub.Notify += Update;
			sub.NotifyMsg += Update;
			sub.NotifySound += Update;
			sub.NotifyVoice += Update;
			sub.NotifyColor += Update;
			sub.NotifyColorNoWrap += UpdateNoWrap;
			sub.TextureSettingHandler += sub_TextureSettingHandler;
    }

    /// <summary>
    /// Adds the text as a single unwrapped entry to both lists, then trims each back to the cap.
    /// </summary>
    private void UpdateNoWrap(string s, Color color)
    {
      lock (List)
      {
        List.Add(new ColorString(s, color));
        while (List.Count > MaxListSize)
        {
          List.RemoveAt(0);
        }
      }
      lock (ReverseViewList)
      {
        ReverseViewList.Add(new ColorString(s, color));
        while (ReverseViewList.Count > MaxListSize)
        {
          ReverseViewList.RemoveAt(0);
        }
      }
    }

    protected virtual void sub_TextureSettingHandler(Texture2D texture)
		{
		}

		public void Clear()
		{
			lock (List)
			{
				List.Clear();
			}
			lock (ReverseViewList)
			{
				ReverseViewList.Clear();
			}
		}

		public virtual void Update(ObserverMsg msg)
		{
			// Clearing first means the message's own text becomes the first entry of the emptied
			// log.
			if (msg.DoClear) { Clear(); }
			Update(msg.Text);
		}

		public virtual void Update(string msg, Color color)
		{
			Update(new ColorString(msg, color));
		}

		public virtual void Update(ColorString msg)
		{
			if (msg != null)
			{
				lock (List)
				{
					if (Width == 0)
					{
						List.Add(msg);
					}
					else
					{
						var l = Measurer.BreakIntoStringList(msg.String, (int)(Width * 0.9f), "     ");
						foreach (var s in l)
						{
							var cs = new ColorString(s, msg.Color);
							List.Add(cs);
						}
					}
				}

				lock (ReverseViewList)
				{
					if (Width == 0)
					{
						ReverseViewList.Add(msg);
					}
					else
					{
						var l = Measurer.BreakIntoStringList(msg.String, (int)(Width * 0.9f), "     ");
						// Reversed so that Draw, which moves up one row per entry, shows the first
						// piece of the message above its continuations.
						l.Reverse();
						foreach (var s in l)
						{
							var cs = new ColorString(s, msg.Color);
							ReverseViewList.Add(cs);
						}
					}
				}
			}

			// Trimming runs even for a null message, so a null Update still enforces the cap.
			lock (List)
			{
				while (List.Count() > MaxListSize)
				{
					List.RemoveAt(0);
				}
			}
			lock (ReverseViewList)
			{
				while (ReverseViewList.Count() > MaxListSize)
				{
					ReverseViewList.RemoveAt(0);
				}
			}
		}

		public virtual void Update(string msg)
		{
			if (msg == null)
			{
				Update((ColorString)null);
				return;

			}
			Update(new ColorString(msg, BorderColor));
		}

		public virtual void Update(ISpaceSounder sounder, string msg)
		{
		}
		public virtual void Update(PlayerName playerName, string cueName)
		{
		}
		public virtual void Update(Player player, string cue)
		{
		}

		public virtual void Draw(GameTime gameTime, GraphicsDevice device, SpriteBatch batch)
		{
			if (!DisplayMe) { return; }

			// A 1×1 texture created on first draw and shared by all instances through the static
			// field; it is stretched to paint the backgrounds.
			if (_pixel == null)
			{
				_pixel = new Texture2D(device, 1, 1, 1, TextureUsage.None, SurfaceFormat.Color);
				_pixel.SetData(new[] { new Color(1, 1, 1, 0.7f) });
			}

			// The newest-indexed entry in the window is drawn last, highest up, and each earlier
			// one sits one row lower.
			int row = device.Viewport.Height - RowHeight - 1;
			batch.Begin();

			// The left panel is nearly opaque when the report is expanded to RowsInBigMode rows
			// and half transparent otherwise.
			var grayness = RowsInReport == RowsInBigMode ? 0.95f : 0.50f;
			batch.Draw(_pixel, new Rectangle(0, device.Viewport.Height - TotalReportHeight,
				device.Viewport.Width / 2+1, TotalReportHeight), new Color(Color.Black, grayness));

			// A second, half-transparent strip covers the right half of the screen at the short
			// report's height.
			batch.Draw(_pixel, new Rectangle(device.Viewport.Width / 2 - 1, device.Viewport.Height - ShortReportHeight,
				device.Viewport.Width / 2 - 1, ShortReportHeight), new Color(Color.Black, 0.5f));

			lock (ReverseViewList)
			{
				// Example: 20 entries, 6 rows and StartRow 0 give i = 14..19; when there are fewer
				// entries than rows the negative indices are skipped.
				for (var i = ReverseViewList.Count - RowsInReport - StartRow; i < ReverseViewList.Count - StartRow; i++)
				{
					if (i >= 0)
					{
						batch.DrawStringFormatted(Font, ReverseViewList[i].String,
																			new Vector2(Margin, row), ReverseViewList[i].Color);
						row -= RowHeight;
					}
				}
			}

			batch.End();
		}

    public void PageUp()
		{
			StartRow -= RowsInReport;
		}

		public void PageDown()
		{
			StartRow += RowsInReport;
		}

		public void LineUp()
		{
			StartRow -= 1;
		}

		public void LineDown()
		{
			StartRow += 1;
		}

		protected int StartRow
		{
			get { return m_StartRow; }
			// Clamps the offset to 0..(Count − RowsInReport); for example 20 entries and 6 rows
			// allow 0..14, and fewer entries than rows force 0. A larger offset shows older
			// entries.
			set { m_StartRow = Math.Max(0, Math.Min(ReverseViewList.Count - RowsInReport, value)); }
		}

		public void Show(bool show)
		{
			DisplayMe = show;
		}
	}
}
