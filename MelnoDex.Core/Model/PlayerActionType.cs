/*
 * Two player action kinds, Download (0) and Play (1).
 */
namespace MelnoDex.Core.Model
{
    public enum PlayerActionType
    {
        Download,
        Play,
    }
}
