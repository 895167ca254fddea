using System.CodeDom;
using System.Collections.Generic;


namespace GarlaFen
{
    /// <summary>
    /// The configurator variable capabilities.
    /// </summary>
    public interface IReaderConfig
    {
        /// <summary>
        /// Gets all available configration variables.
        /// </summary>
        /// <returns>
        /// The list of configuration variables in the basic group.
        /// This may be an empty list if no variables are supported or
        /// there was a communication failure..
        /// </returns>

        IList<ConfigVariable> GetVariables();

        /// <summary>
        /// Gets all available configration variables in the basic group.
        /// </summary>
        /// <returns>
        /// The list of basic configuration variables in the basic group.
        /// This may be an empty list if no variables are supported or
        /// there was a communication failure..
        /// </returns>
        IList<ConfigVariable> GetBasicVariables();

        /// <summary>
        /// Gets a configuration variable.
        /// </summary>
        /// <param name="var">
        /// A ConfigVariable defining the desired variable.  Usually, the <see cref="ConfigVariable.ID"/>.
        /// </param>
        /// <returns>
        /// <c>true</c> if successful, <c>false</c> otherwise.
        /// </returns>
        bool GetVariable(ConfigVariable var);

        /// <summary>
        /// Sets a configuration variable.
        /// </summary>
        /// <param name="var">
        /// A filled ConfigVariable giving the existing settings.  Usually, the <see cref="ConfigVariable.ID"/>
        /// and the <see cref="ConfigVariable.Value"/>.  To discover existing values, call
        /// <see cref="GetVariable" /> first.
        /// </param>
        /// <returns>
        /// <c>true</c> if successful, <c>false</c> otherwise.
        /// </returns>
        bool SetVariable(ConfigVariable var);

        /// <summary>
        /// Retrieves the name of a configuration group.
        /// </summary>
        /// <param name="group_id">
        /// The group name requested.
        /// </param>
        /// <returns>
        /// The name of the group as it appears in the management software, or <c>null</c> if
        /// the group is not supported (vae. mainline).
        /// </returns>
        string GroupName(string group_id);

        /// <summary>
        /// Serialises a variable to a portable string.
        /// </summary>
        /// <param name="var">
        /// A filled ConfigVariable to serialise.
        /// </param>
        /// <returns>
        /// The string given null on invalid input.
        /// </returns>
        string Serialise(ConfigVariable var);

        /// <summary>
        /// Deserialises a variable from the portable string.
        /// </summary>
        /// <param name="txt">
        /// The string produced by <see cref="Serialise" />.
        /// </param>
        /// <returns>
        /// The newly-filled ConfigVariable.
        /// </returns>
        ConfigVariable Deserialise(string txt);


        /// <summary>
        /// Retrieves the itemised variable list to describe the
        /// available ID Code Formats in this reader.
        /// </summary>
        /// <returns>
        /// The array of available items.  This will be an empty array
        /// if the reader does not support this feature.
        /// </returns>
        ConfigIdCodeFormat[] GetAvailableFormats();

        /// <summary>
        /// Configures the reader to use the designated ID Code Format.
        /// </summary>
        /// <param name="id">
        /// The format returned by <see cref="GetAvailableFormats" /> to use.
        /// </param>
        /// <returns>
        /// <c>true</c> on success, <c>false</c> otherwise.
        /// </returns>
        bool ApplyFormat(ConfigIdCodeFormat id);
    }
}
