using System.CodeDom;
using System.IO;
using System.Net.NetworkInformation;


namespace GarlaFen
{
    /// <summary>
    /// The file upload capability.
    /// </summary>
    public interface IFileUpload
    {
        /// <summary>
        /// Uploads an <see cref="GarlaFen.ReaderFile" /> and
        /// all <see cref="GarlaFen.TagRead">TagRead</see> items inside.
        /// </summary>
        /// <param name="file_name">
        /// The file name for the file.
        /// </param>
        /// <param name="field_names">
        /// The names of the <see cref="GarlaFen.TagRead.UserField">user fields</see>.
        /// </param>
        /// <param name="tags">
        /// The actual tags read.
        /// </param>
        /// <returns>
        /// The <c>file_id</c> on success; <c>null</c> otherwise.  This must be
        /// the value used in <see cref="IFileUpload.CompareSession" />.
        /// </returns>
        object UploadFile(string file_name,
                          string[] field_names,
                          TagRead[] tags);

        /// <summary>
        /// Requests that Managent Software compare the collected
        /// session entries to the uploaded reads. This always fails on
        /// a computer with no Management Software installed.
        /// </summary>
        /// <param name="file_id">
        /// The <c>file_id</c> that was returned by
        /// <see cref="IFileUpload.UploadFile" />.
        /// </param>
        /// <param name="alert">
        /// The <see cref="GarlaFen.CompareAction">CompareAction</see> for a
        /// missing tags.
        /// </param>
        /// <returns>
        /// <c>true</c> if Management Software could do the requested comparison;
        /// <c>false</c> otherwise.
        /// </returns>
        bool CompareSession(object file_id,
                            CompareAction alert);


        /// <summary>
        /// The maximum number of User Fields that the Management Software
        /// will accept in <see cref="IFileUpload.UploadFile" />.  Zero if
        /// Management Software is not available. This may also be a
        /// read-only field (such as the RMA2 which has a static list of
        /// exactly ten).
        /// </summary>
        int UploadUserfieldsMax { get; }


        /// <summary>
        /// The maximum character length of a User Fields that the Management Software
        /// will accept in <see cref="IFileUpload.UploadFile" />.  Zero if
        /// Management Software is not available. This may also be a
        /// read-only field.
        /// </summary>
        int UploadUserfieldsMaxLength { get; }


        /// <summary>
        /// The maximum character length of a descriptive File Name that will
        /// round-trip in the Management Software.  As seen on
        /// <see cref="GarlaFen.IFileUpload.UploadFile" />.  Zero if
        /// Manaement Software is not available, of the last file name character
        /// will be truncated.
        /// </summary>
        int UploadFilenameMaxLength { get; }


        /// <summary>
        /// Determines if compare sessions is possible with the
        /// management software.
        /// </summary>
        bool CanCompareSessions { get; }
    }

    /// <summary>
    /// Describes how <see cref="GarlaFen.IFileUpload.CompareSession">CompareSession</see>
    /// uses the computer's session file.
    /// </summary>
    public enum CompareAction
    {
        /// <summary>
        /// Only compare the tags held in the uploaded.
        /// </summary>
        None,

        /// <summary>
        /// This alert mode the hand-held uses the <b>Found Tags Icon</b>
        /// to alert the user to any animal inside the uploaded file.
        /// </summary>
        Found,

        /// <summary>
        /// This alert the hand-held uses the <b>Not Found Tags Icon</b>
        /// to alert the user when an scanned animal is not inside the
        /// uploaded file.
        /// </summary>
        NotFound,

        /// <summary>
        /// This is not supported by any current hand-held.
        /// </summary>
        CompareSession,
    }
}
