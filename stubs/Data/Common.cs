// Stand-in for the front application's API (see README).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Resto.Front.Api.Data.Common
{
    public interface IEntity
    {
        Guid Id { get; }
    }

    /// <summary>Keeps the fields that the front application gives and a class does not declare.</summary>
    public abstract class FrontObject
    {
        [JsonExtensionData]
        private IDictionary<string, JToken> _fields = new Dictionary<string, JToken>();
    }

    public abstract class Entity : FrontObject, IEntity
    {
        public Guid Id { get; set; }
    }

    public sealed class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; }
    }
}
