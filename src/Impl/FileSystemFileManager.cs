/*
 * Manages files by keeping metadata records in an IDataStore and the content as files on disk in
 * one configured directory. Each file on disk is named by hashing the record's Id, so the record
 * alone locates its content. Create stores the record and then writes the bytes. Update and Delete
 * first load the record and apply CheckAccess, and FindById does the same before reading the bytes
 * back. Returned models report the later of the creation and change times.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using EVSANO.Core.Settings;
using EVSANO.DataAccess.Interfaces;
using EVSANO.FileStorage.Contracts.Interfaces;
using EVSANO.FileStorage.Contracts.Model;
using EVSANO.FileStorage.FileSystem.Entities;
using EVSANO.FileStorage.FileSystem.Utils;

namespace EVSANO.FileStorage.FileSystem.Impl
{
    public class FileSystemFileManager : IFileManager
    {
        /// <summary>
        /// Read once from settings and created on first use by CheckAndGetFilePath.
        /// </summary>
        private readonly string _fileStorageDirectory;
        private readonly IDataStore _dataStore;

        public FileSystemFileManager(IDataStore dataStore, IOptions<ApplicationCustomSettings> applicationCustomSettings)
        {
            _dataStore = dataStore;
            _fileStorageDirectory = applicationCustomSettings.Value.FileStorageDirectory;
        }

        public async Task<FileModel> CreateAsync(FileDataModel model)
        {
            var file = new BinaryFile
            {
                FileName    = model.FileName,
                AccessType  = model.AccessType,
                AuthorId    = model.AuthorId,
                RoleIds     = model.RoleIds
            };

            // The Id already exists from the constructor, so storing the record first does not
            // change the path that follows.
            await _dataStore.CreateAsync(file);

            var filePath = CheckAndGetFilePath(file, false);

            if (File.Exists(filePath))
                File.Delete(filePath);

            // Create returns an open stream, and Close releases it before WriteAllBytes opens the
            // same path.
            File.Create(filePath).Close();
            File.WriteAllBytes(filePath, model.Bytes);

            return new FileModel
                   {
                       Id           = file.Id,
                       Name         = file.FileName,
                       AccessType   = file.AccessType,
                       AuthorId     = file.AuthorId,
                       RoleIds      = file.RoleIds,
                       CreationTime = GetCreationTime(file)
                   };
        }

        /// <summary>
        /// Files are created one at a time in list order. If one fails, the earlier ones stay
        /// created and the exception propagates.
        /// </summary>
        public async Task<List<FileModel>> CreateAsync(List<FileDataModel> models)
        {
            var result = new List<FileModel>();

            foreach (var model in models)
                result.Add(await CreateAsync(model));

            return result;
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public async Task<FileModel> UpdateAsync(Guid id, FileDataModel model, string authorId = null, string roleId = null)
        {
            var foundItem = await _dataStore.GetAsync<BinaryFile, Guid>(id);

            if (foundItem != null)
            {
                // The check uses the stored AccessType, AuthorId and RoleIds before the model
                // replaces them. A caller who passes it can therefore reassign the owner or the
                // access type.
                CheckAccess(foundItem, authorId, roleId);

                foundItem.AccessType = model.AccessType;
                foundItem.AuthorId   = model.AuthorId;
                foundItem.FileName   = model.FileName;
                foundItem.RoleIds    = model.RoleIds;
                foundItem.ChangedTime = DateTime.Now;

                // False is passed because the content is rewritten here and need not exist yet.
                var filePath = CheckAndGetFilePath(foundItem, false);

                if (File.Exists(filePath))
                    File.Delete(filePath);

                File.Create(filePath).Close();
                File.WriteAllBytes(filePath, model.Bytes);

                // The record is saved only after the disk write succeeds.
                await _dataStore.UpdateAsync(foundItem);

                return new FileModel()
                       {
                           Id = foundItem.Id,
                           Name = foundItem.FileName,
                           AccessType = foundItem.AccessType,
                           AuthorId = foundItem.AuthorId,
                           RoleIds = foundItem.RoleIds,
                           CreationTime = GetCreationTime(foundItem)
                       };
            }

            return null;
        }

        public async Task DeleteAsync(Guid id, string authorId = null, string roleId = null)
        {
            var foundItem = await _dataStore.GetAsync<BinaryFile, Guid>(id);

            if (foundItem != null)
            {
                CheckAccess(foundItem, authorId, roleId);
                
                await _dataStore.DeleteAsync(foundItem);
            }
        }

        public async Task<FileDataModel> FindByIdAsync(Guid id, string authorId = null, string roleId = null)
        {
            var file = await _dataStore.GetAsync<BinaryFile, Guid>(id);

            // Unlike UpdateAsync and DeleteAsync, an unknown id is an error here.
            if (file == null)
                throw new FileNotFoundException();

            CheckAccess(file, authorId, roleId);

            // True makes missing content throw FileNotFoundException, as a missing record does.
            var filePath = CheckAndGetFilePath(file, true);

            return new FileDataModel()
                   {
                       FileName     = file.FileName,
                       Bytes        = File.ReadAllBytes(filePath),
                       AccessType   = file.AccessType,
                       AuthorId     = file.AuthorId,
                       RoleIds      = file.RoleIds,
                       CreationTime = GetCreationTime(file)
                   };
        }

        private string CheckAndGetFilePath(BinaryFile fi, bool checkFilePath = true)
        {
            if(fi == null)
                throw new FileNotFoundException();

            // A default Guid would give every such record the same path, so it is rejected.
            if(fi.Id == default) 
                throw new ArgumentException(nameof(fi.Id));
            
            // The stored name is 32 hex characters from the MD5 of the Id string, not the user's
            // file name.
            var fileName = Hasher.GetHash(fi.Id.ToString());

            if (!Directory.Exists(_fileStorageDirectory))
                Directory.CreateDirectory(_fileStorageDirectory);
            
            var filePath = Path.Combine(_fileStorageDirectory, fileName);

            if (checkFilePath)
            {
                if (!File.Exists(filePath))
                    throw new FileNotFoundException();
            }

            return filePath;
        }

        private void CheckAccess(BinaryFile file, string authorId, string roleId)
        {
            switch (file.AccessType)
            {
                case Contracts.Enums.FileAccessType.Public:
                    break;
                case Contracts.Enums.FileAccessType.Private:
                    // The comparison ignores case. A null or different authorId makes Equals
                    // false, which denies access.
                    if (!file.AuthorId.Equals(authorId, StringComparison.OrdinalIgnoreCase))
                        throw new UnauthorizedAccessException();

                    break;
                case Contracts.Enums.FileAccessType.ForAuth:
                    // Any non-empty authorId passes, and it is not compared with the file's
                    // author.
                    if (string.IsNullOrEmpty(authorId))
                        throw new UnauthorizedAccessException();

                    break;
                case Contracts.Enums.FileAccessType.ForRoles:
                    if (string.IsNullOrEmpty(roleId) || !ContainsRoleId(file.RoleIds, roleId))
                        throw new UnauthorizedAccessException();

                    break;
                default:
                    // Any AccessType value not handled above is refused by throwing.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Matches roleId only as a whole token, where neighbours are not letters, digits, '-' or
        /// '_'. For roleIds "admin,user-2", "user" is found at index 6 and ends at 10 before '-',
        /// so it is rejected and the method returns false. "admin" at 0 ends at 5 before ',', so it
        /// matches.
        /// </summary>
        private static bool ContainsRoleId(string roleIds, string roleId)
        {
            if (string.IsNullOrEmpty(roleIds))
                return false;

            static bool IsRoleIdChar(char c) => char.IsLetterOrDigit(c) || c == '-' || c == '_';

            var index = roleIds.IndexOf(roleId, StringComparison.Ordinal);

            while (index >= 0)
            {
                var end = index + roleId.Length;

                if ((index == 0 || !IsRoleIdChar(roleIds[index - 1])) &&
                    (end == roleIds.Length || !IsRoleIdChar(roleIds[end])))
                    return true;

                // Restarting at index + 1 also finds overlapping occurrences.
                index = roleIds.IndexOf(roleId, index + 1, StringComparison.Ordinal);
            }

            return false;
        }

        private DateTime GetCreationTime(BinaryFile file)
        {
            // For example, a file created at 10:00 and changed at 11:00 reports 11:00.
            return file.CreationTime > file.ChangedTime
                       ? file.CreationTime
                       : file.ChangedTime;
        }
    }
}
