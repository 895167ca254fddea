/*
 * Declares three event-handler delegate types, each taking a sender and its own event-arguments
 * type.
 */
namespace PetReader_SW
{
    public delegate void StatusEventHandler(object sender, StatusEventArgs e);
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
    public delegate void ResultEventHandler(object sender, ResultEventArgs e);
}
