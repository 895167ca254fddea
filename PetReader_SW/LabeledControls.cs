using System;
using System.Drawing;
using System.Windows.Forms;

namespace PetReader_SW
{
	/// <summary>
	/// A caption beside the input of one reader setting. Bold marks a changed value, Error a value
	/// the reader would refuse.
	/// </summary>
	public abstract class LabeledControl : UserControl, IVariableControl
	{
		readonly Label label = new Label() { AutoSize = true, Location = new Point(0, 4) };
		protected readonly Control input;
		bool error = false;

		/// <summary>
		/// The input sits at x=230 and is 170 wide, so each control is 400 wide and a caption must
		/// fit in 230 pixels. The height is the input's plus 2.
		/// </summary>
		protected LabeledControl(Control input)
		{
			this.input = input;
			input.Location = new Point(230, 0);
			input.Width = 170;
			Controls.Add(label);
			Controls.Add(input);
			Size = new Size(input.Right, input.Height + 2);
		}

		public override string Text { get { return label.Text; } set { label.Text = value; } }
		public abstract string Value { get; set; }
		/// <summary>
		/// Each set builds a new Font from the current one.
		/// </summary>
		public bool Bold { get { return label.Font.Bold; } set { label.Font = new Font(label.Font, value ? FontStyle.Bold : FontStyle.Regular); } }
		/// <summary>
		/// Error only recolours the input. It does not stop the value being read.
		/// </summary>
		public bool Error { get { return error; } set { error = value; input.BackColor = value ? Color.LightPink : SystemColors.Window; } }

		public event EventHandler ValueChanged;
		protected void value_changed(object sender, EventArgs e)
		{
			// Raised with this control as sender, not the inner input.
			ValueChanged?.Invoke(this, e);
		}
	}

	public class LabeledBox : LabeledControl
	{
		public LabeledBox() : base(new TextBox()) { input.TextChanged += value_changed; }
		public override string Value { get { return input.Text; } set { input.Text = value; } }
	}

	public class LabeledMaskBox : LabeledControl
	{
		/// <summary>
		/// Value is the text without colons and prompt characters, at most twelve characters.
		/// </summary>
		public LabeledMaskBox() : base(new MaskedTextBox("AA:AA:AA:AA:AA:AA") { TextMaskFormat = MaskFormat.ExcludePromptAndLiterals }) { input.TextChanged += value_changed; }
		public override string Value { get { return input.Text; } set { input.Text = value; } }
	}

	public class LabeledCheck : LabeledControl
	{
		public LabeledCheck() : base(new CheckBox()) { ((CheckBox)input).CheckedChanged += value_changed; }
		/// <summary>
		/// Any value other than "1" clears the box.
		/// </summary>
		public override string Value { get { return ((CheckBox)input).Checked ? "1" : "0"; } set { ((CheckBox)input).Checked = value == "1"; } }
	}

	public class LabeledComBox : LabeledControl
	{
		public LabeledComBox() : base(new ComboBox()) { input.TextChanged += value_changed; }
		public ComboBox.ObjectCollection Items { get { return ((ComboBox)input).Items; } }
		public int SelectedIndex { get { return ((ComboBox)input).SelectedIndex; } set { ((ComboBox)input).SelectedIndex = value; } }
		/// <summary>
		/// Value is the typed or shown text, not the selected index.
		/// </summary>
		public override string Value { get { return input.Text; } set { input.Text = value; } }
	}

	/// <summary>
	/// Variable ids that the settings form treats apart.
	/// </summary>
	public static class ConfigVariableID
	{
		/// <summary>
		/// Left out of Apply. None of the readers' variables is this object.
		/// </summary>
		public static readonly object UserPreserver = new object();
	}
}
