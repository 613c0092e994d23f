/*
 * Keeps a set of global boolean switches as static auto-properties with no logic behind them. Each
 * starts false, and any code in the process can set or read them at any time, so they are shared
 * state with no locking or change notification.
 */
using System.Windows.Forms;
using ZalteVan.Application;
using ZalteVan.ModelSpace;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ViewSpace.XnaFog;
using ZalteVan.DORVADEX.Collections;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.DORVADEX.XML;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNAnimation;
using XNAnimation.Effects;
using ZalteVan.DORVADEX.Keyboards;

namespace ZalteVan.Application
{
	/// <summary>
	/// God Mode variables. Not knowlingly used in most cases.
	/// </summary>
	public static class GodMode
	{
		public static bool Editor { get; set; }
		public static bool AISpy { get; set; }
		public static bool BillBoardTest { get; set; }
		public static bool SceneryModelsInEditor { get; set; }
		public static bool ApplyToAllMapsInEditor { get; set; }
		public static bool FreeCamera { get; set; }
		public static bool ConsoleAvailable { get; set; }
		/// <summary>
		/// Nothing here ties this to LowRes3DModels, so both can be true at the same time.
		/// </summary>
		public static bool MedRes3DModels { get; set; }
		public static bool LowRes3DModels { get; set; }
		public static bool NoVersionCheck { get; set; }
		public static bool MagicTreehouse { get; set; }
		public static bool PixelShader2 { get; set; }
		public static bool LogFile { get; set; }
	}
}
