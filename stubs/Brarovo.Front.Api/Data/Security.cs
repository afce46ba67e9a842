// Stand-in for the Brarovo Front host API: users and credentials.
using System;

namespace Brarovo.Front.Api.Data.Security
{
    /// <summary>Proof of an authenticated user, needed to change data.</summary>
    public interface ICredentials
    {
    }

    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
        bool IsSessionOpen { get; }
        UserType Type { get; }
    }

    public enum UserType
    {
        Waiter,
        Cashier,
        Manager
    }
}
