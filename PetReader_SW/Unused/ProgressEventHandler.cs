/*
 * Handler signature for events that report progress through ProgressEventArgs.
 */
namespace PetReader_SW
{
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
}
