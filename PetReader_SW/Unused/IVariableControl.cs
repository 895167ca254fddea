/*
 * Contract for a control with label text, a string value, bold and error flags, and a value-change
 * event.
 */
using System;

namespace PetReader_SW
{
    public interface IVariableControl
    {
        string Text { get; set; }
        string Value { get; set; }
        bool Bold { get; set; }
        bool Error { get; set; }
        event EventHandler ValueChanged;
    }
}
