/*
 * Builds one WinForms input control for a GarlaFen.ConfigVariable, chosen by the variable's Type,
 * and checks each edit against the stored value and the Min/Max limits. The constructor calls
 * GetControlByType, which creates a labeled check, text box, combo box or masked box, loads the
 * current value into it and subscribes one of the ValueChanged handlers. Each handler first clears
 * Error, Bold and Modified, then sets Error for invalid input, or sets Bold and Modified when a
 * valid value differs from Variable.Value. Setting Modified raises InputModified, so listeners
 * hear about every edit, while ResetModified clears the flag and the bold text without raising it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
namespace PetReader_SW
{
    public class ConfigUI
    {
        /// <summary>
        /// Backing field for Modified, which lets ResetModified clear the flag without raising
        /// InputModified.
        /// </summary>
        private bool _modified = false;

        public GarlaFen.ConfigVariable Variable { get; private set; }
        public Control InputControl { get; private set; }
        public bool Modified { get { return _modified; }
            // Raises InputModified on every assignment, even when the value does not change, so a
            // single edit can raise it twice: once for the reset to false and once for true.
            private set { _modified = value; InputModified?.Invoke(this, new EventArgs()); } }

        public event EventHandler InputModified;

        public ConfigUI(GarlaFen.ConfigVariable var)
        {
            Variable = var;
            InputControl = GetControlByType(var);
            // Nothing can be subscribed to InputModified yet, so this assignment only sets the
            // starting state.
            Modified = false;

            InputControl.Text = var.Name;
            // The variable's ID is stored as text in Name, so a form can match a control back to
            // its variable.
            InputControl.Name = var.ID.ToString();
        }

        public void ResetModified()
        {
            _modified = false;
            ((IVariableControl)InputControl).Bold = false;
        }

        private Control GetControlByType(GarlaFen.ConfigVariable var)
        {
            Control control = null;
            switch (var.Type)
            {
                case GarlaFen.ConfigVariableType.Boolean:
                { 
                    control = new LabeledCheck();
                    ((LabeledCheck)control).Value = var.Value;
                    ((LabeledCheck)control).ValueChanged += cbox_CheckedChanged;
                    break;
                }
                case GarlaFen.ConfigVariableType.Long:
                {
                    control = new LabeledBox();
                    ((LabeledBox)control).Value = var.Value;
                    ((LabeledBox)control).ValueChanged += numberBox_ValueChanged;
                    break;
                }
                case GarlaFen.ConfigVariableType.Short:
                {
                    control = new LabeledBox();
                    ((LabeledBox)control).Value = var.Value;
                    ((LabeledBox)control).ValueChanged += numberBox_ValueChanged;
                    break;
                }
                case GarlaFen.ConfigVariableType.Byte:
                {
                    control = new LabeledBox();
                    ((LabeledBox)control).Value = var.Value;
                    ((LabeledBox)control).ValueChanged += numberBox_ValueChanged;
                    break;
                }
                case GarlaFen.ConfigVariableType.ByteArray:
                {
                    control = new LabeledBox();
                    ((LabeledBox)control).Value = var.Value;
                    ((LabeledBox)control).ValueChanged += byteArrBox_ValueChanged;
                    break;  
                }
                case GarlaFen.ConfigVariableType.Enumerate:
                {
                    control = new LabeledComBox();
                    foreach (KeyValuePair<int, string> item in var.Options)
                    {
                        ((LabeledComBox)control).Items.Add(item.Key.ToString() + " (" + item.Value + ")");
                        // Only the text before the first space in the stored value is parsed, so a
                        // stored "3 (Fast)" or "3" selects the item whose key is 3.
                        if (item.Key == int.Parse(var.Value.Split(' ')[0]))
                            ((LabeledComBox)control).SelectedIndex = ((LabeledComBox)control).Items.Count - 1;
                    }
                    ((LabeledComBox)control).ValueChanged += combox_SelectedIndexChanged;
                    break;
                }
                case GarlaFen.ConfigVariableType.String:
                {
                    control = new LabeledBox();
                    ((LabeledBox)control).Value = var.Value.Trim('\"');
                    ((LabeledBox)control).ValueChanged += stringBox_ValueChanged;
                    break;
                }
                case GarlaFen.ConfigVariableType.MACAddress:
                {
                    control = new LabeledMaskBox();
                    ((LabeledMaskBox)control).Value = var.Value;
                    ((LabeledMaskBox)control).ValueChanged += maskedBox_ValueChanged;
                    break;
                }
            }

            control.BackColor = Color.FromKnownColor(KnownColor.Control);
            return control;
        }

        private void cbox_CheckedChanged(Object sender, EventArgs e)
        {
            LabeledCheck box = (LabeledCheck)InputControl;
            box.Bold = Modified = (box.Value != Variable.Value);
        }

        private void numberBox_ValueChanged(Object sender, EventArgs e)
        {
            LabeledBox box = (LabeledBox)InputControl;
            box.Error = false;
            box.Bold = false;
            Modified= false;
            // The limits are inclusive: with Min 0 and Max 255, "300" or "abc" sets Error.
            // Comparing parsed numbers means "007" against a stored "7" does not count as
            // modified.
            if(!long.TryParse(box.Value, out long val) || val < Variable.Min || val > Variable.Max)
            {
                box.Error = true;
            }
            else if (val != long.Parse(Variable.Value))
            {
                box.Bold = true;
                Modified = true;
            }
        }

        private void byteArrBox_ValueChanged(Object sender, EventArgs e)
        {
            LabeledBox box = (LabeledBox)InputControl;
            box.Bold = false;
            box.Error = false;
            Modified = false;

            if (!isHex(box.Value))
            {
                box.Error = true;
            }
            else if(box.Value.Length < Variable.Min * 2 || box.Value.Length > Variable.Max * 2)
            {
                box.Error = true;
            }
            else if(box.Value != Variable.Value)
            {
                box.Bold = true;
                Modified = true;
            }
        }

        private void combox_SelectedIndexChanged(Object sender, EventArgs e)
        {
            LabeledComBox box = (LabeledComBox)sender;
            box.Bold = false;
            box.Error = false;
            Modified = false;

            // The selection must exactly match one of the "key (label)" strings built in
            // GetControlByType.
            if (!box.Items.Contains(box.Value))
            {
                box.Error = true;
            }
            else if(box.Value.Trim() != Variable.Value.Trim())
            {
                box.Bold = true;
                Modified = true;
            }
        }

        private void stringBox_ValueChanged(Object sender, EventArgs e)
        {
            LabeledBox box = (LabeledBox)sender;
            box.Bold = false;
            box.Error = false;
            Modified = false;

            // The limits apply to the character count here, not to a numeric value.
            if (box.Value.Length < Variable.Min || box.Value.Length > Variable.Max)
            {
                box.Error = true;
            }
            else if (box.Value != Variable.Value.Trim('\"'))
            {
                box.Bold = true;
                Modified = true;
            }
        }

        private void maskedBox_ValueChanged(Object sender, EventArgs e)
        {
            LabeledMaskBox box = (LabeledMaskBox)sender;
            box.Bold = false;
            box.Error = false;
            Modified = false;

            // Colons are removed first, so "00:1A:2B:3C:4D:5E" becomes 12 hex characters and
            // passes when Min and Max are both 6. The result is compared with Variable.Value with
            // no separators.
            string hex = box.Value.Replace(":","").Trim();

            if (!isHex(hex))
            {
                box.Error = true;
            }
            else if (hex.Length < Variable.Min*2 || hex.Length > Variable.Max*2)
            {
                box.Error = true;
            }
            else if (hex != Variable.Value)
            {
                box.Bold = true;
                Modified = true;
            }
        }

        private bool isHex(string hex)
        {
            foreach (char c in hex)
            {
                // Only ASCII digits and the letters a–f or A–F pass. An empty string returns true,
                // so empty input is caught only by the length check that follows.
                if ((c < '0' || c > '9') && (c < 'a' || c > 'f') && (c < 'A' || c > 'F'))
                    return false;
            }
            return true;
        }
    }
}
