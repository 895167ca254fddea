/*
 * Defines a contract for a control that exposes text and value strings, bold and error flags, and
 * a value-changed event.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.FileIO;

namespace PetReader_SW
{
    public interface IVariableControl
    {
        string Text { get; set; }
        string Value { get; set; }
        bool Bold { set; get; }
        bool Error { get; set; }

        event EventHandler ValueChanged;
    }
}
