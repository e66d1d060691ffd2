/*
 * An interface and its implementing class, both without members.
 */
namespace MvaAppApiShared.Info
{
    public interface IMvaApplicationInfoHolder
    {
    }

    public class MvaApplicationInfoHolder : IMvaApplicationInfoHolder
    {
    }
}
