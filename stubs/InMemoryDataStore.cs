// Stand-in for EVSANO.DataAccess's database-backed store: keeps the entities in memory, by type and id.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EVSANO.DataAccess.Interfaces;

namespace EVSANO.DataAccess.Impl
{
    public class InMemoryDataStore : IDataStore
    {
        private readonly Dictionary<(Type, object), object> _entities = new Dictionary<(Type, object), object>();

        public Task CreateAsync<TKey>(BaseEntity<TKey> entity)
        {
            // Stamped as a database store would on insert.
            entity.CreationTime = DateTime.Now;
            _entities.Add((entity.GetType(), entity.Id), entity);
            return Task.CompletedTask;
        }

        public Task<TEntity> GetAsync<TEntity, TKey>(TKey id) where TEntity : BaseEntity<TKey>
        {
            _entities.TryGetValue((typeof(TEntity), id), out var entity);
            return Task.FromResult((TEntity)entity);
        }

        public Task UpdateAsync<TKey>(BaseEntity<TKey> entity)
        {
            _entities[(entity.GetType(), entity.Id)] = entity;
            return Task.CompletedTask;
        }

        public Task DeleteAsync<TKey>(BaseEntity<TKey> entity)
        {
            _entities.Remove((entity.GetType(), entity.Id));
            return Task.CompletedTask;
        }
    }
}
