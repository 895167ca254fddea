/*
 * Declares event delegate types, an interface for a control that shows a named value with bold and
 * error styling, and the choices for how often to check for updates.
 */
using System;
using System.Windows.Forms;

namespace PetReader_SW
{
    public delegate void StatusEventHandler(object sender, StatusEventArgs e);
    public delegate void ResultEventHandler(object sender, ResultEventArgs e);
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
  

    public interface IVariableControl
    {
       string Text {get;set;}
       string Value {get;set;}
       bool Bold{get;set;}
       bool Error{get;set;}

        event EventHandler ValueChanged;
    }

    /// <summary>
    /// SoftwareUpdater.TimeToCheck reads this setting: Weekly waits 7 days since the last check,
    /// and Monthly waits 30.
    /// </summary>
    public enum Update_freq
    {
        Update_Never = 0,
        Update_Weekly = 1,
        Update_Monthly = 2,
        Update_Always = 3,
    }
}
