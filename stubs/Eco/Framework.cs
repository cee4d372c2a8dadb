// Stand-in for the groups and logging framework that the module builds on: not the real framework.
namespace Eco.EM.Framework.Groups
{
    public class SimpleGroupUser { }

    /// <summary>Something the groups framework can grant or refuse by its identifier.</summary>
    public interface IGroupAuthorizable
    {
        string Identifier { get; }
        bool Permit(SimpleGroupUser user);
    }
}

namespace Eco.EM.Framework.Logging
{
    public class Logger { }
}
