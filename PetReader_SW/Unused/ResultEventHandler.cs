/*
 * Handler signature for events that deliver a result through ResultEventArgs.
 */
namespace PetReader_SW
{
    public delegate void ResultEventHandler(object sender, ResultEventArgs e);
}
