/*
 * Handler signature for events that report status through StatusEventArgs.
 */
namespace PetReader_SW
{
    public delegate void StatusEventHandler(object sender, StatusEventArgs e);
}
