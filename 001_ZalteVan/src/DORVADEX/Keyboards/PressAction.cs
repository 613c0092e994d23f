/*
 * Pairs a keyboard key with the action to run for it: an ICommand, a parameterless delegate or a
 * token-taking handler, set by whichever constructor is used. The unused action fields stay null,
 * and shift and control stay false except through the four-argument constructor.
 */
using ZalteVan.ModelSpace.Command;
using Microsoft.Xna.Framework.Input;

namespace ZalteVan.DORVADEX.Keyboards
{
	public class PressAction
	{
		public delegate void DelegateCommand();
		public PressAction(Keys _key, ICommand _command)
		{
			command = _command;
			key = _key;
		}

		public PressAction(Keys _key,bool _shift,bool _control, ICommand _command)
			: this (_key,_command)
		{
			shift = _shift;
			control = _control;
		}

		public PressAction(Keys _key, DelegateCommand _delCommand)
		{
			delCommand = _delCommand;
			key = _key;
		}

		public DelegateCommand delCommand;

		public delegate void KeyPressing(string[] tokens);
		public KeyPressing KeyPressingHandler;

		public PressAction(Keys _key, KeyPressing keyPressingHandler, string[] tokens)
		{
			key = _key;
			// The field starts null here, so this just stores the handler.
			this.KeyPressingHandler += keyPressingHandler;
			this.Tokens = tokens;
		}

		public ModelSpace.Command.ICommand command;
		public Microsoft.Xna.Framework.Input.Keys key;
		public string[] Tokens;
		public bool shift, control;
	}
}
