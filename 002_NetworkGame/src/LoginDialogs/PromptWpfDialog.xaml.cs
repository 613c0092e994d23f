/*
 * Prompt dialog that shows a message with an editable starting answer. OK stores the entered text
 * in Response and button1 stores null, and both close the Window passed in, not this control.
 */
using System.Windows;
using System.Windows.Controls;

namespace NetworkGame.LoginDialogs
{
	public partial class PromptWpfDialog
	{
		private string Message;
		private readonly Window Window;

		public string Response { get; private set; }

		public PromptWpfDialog(string msg, Window window, string initPrompt)
		{
			Window = window;
			this.InitializeComponent();
			TextBox.Text = msg;
			PromptTextBox.Text = initPrompt;
		}

		private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{

		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			Response = PromptTextBox.Text;
			Window.Close();
		}

		private void button1_Click(object sender, RoutedEventArgs e)
		{
			Response = null;
			Window.Close();
		}
	}
}
