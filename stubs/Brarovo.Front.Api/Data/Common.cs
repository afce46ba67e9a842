// Stand-in for the Brarovo Front host API: entity change notifications.
namespace Brarovo.Front.Api.Data.Common
{
    public sealed class EntityChangedEventArgs<T>
    {
        internal EntityChangedEventArgs(T entity, EntityEventType eventType)
        {
            Entity = entity;
            EventType = eventType;
        }

        public T Entity { get; }

        public EntityEventType EventType { get; }
    }

    /// <summary>The stand-in raises only Created.</summary>
    public enum EntityEventType
    {
        Created
    }
}
