/*
 * Two values telling whether a door swings toward top or down.
 */
namespace TalriTor.DoorOrientation
{
    public enum DoorCreated
    {
        SwingTop,
        SwingDown
    }
}
