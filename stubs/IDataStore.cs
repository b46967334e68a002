// Stand-in for EVSANO.DataAccess's IDataStore: only the calls the file storage makes.
using System.Threading.Tasks;
using EVSANO.DataAccess.Impl;

namespace EVSANO.DataAccess.Interfaces
{
    public interface IDataStore
    {
        Task CreateAsync<TKey>(BaseEntity<TKey> entity);
        Task<TEntity> GetAsync<TEntity, TKey>(TKey id) where TEntity : BaseEntity<TKey>;
        Task UpdateAsync<TKey>(BaseEntity<TKey> entity);
        Task DeleteAsync<TKey>(BaseEntity<TKey> entity);
    }
}
