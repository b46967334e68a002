/*
 * Creates files singly or in a batch, each returning FileModel metadata whose Id the other calls
 * take. Update, delete and read can also take an optional author and role that describe the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EVSANO.FileStorage.Contracts.Model;

namespace EVSANO.FileStorage.Contracts.Interfaces
{
    public interface IFileManager
    {
        Task<FileModel> CreateAsync(FileDataModel model);
        Task<List<FileModel>> CreateAsync(List<FileDataModel> models);
        Task<FileModel> UpdateAsync(Guid id, FileDataModel model, string authorId = null, string roleId = null);
        Task DeleteAsync(Guid id, string authorId = null, string roleId = null);
        Task<FileDataModel> FindByIdAsync(Guid id, string authorId = null, string roleId = null);
    }
}
