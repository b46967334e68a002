/*
 * Tests the file-system manager against an in-memory data store and a fresh temporary directory.
 * xUnit builds a new instance for each test, and Dispose deletes that directory. The tests check
 * the bytes on disk under a hashed name of the id, and the records in the store. They also check
 * the access rule for each FileAccessType and what happens with ids that do not exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using EVSANO.Core.Settings;
using EVSANO.DataAccess.Impl;
using EVSANO.FileStorage.Contracts.Enums;
using EVSANO.FileStorage.Contracts.Interfaces;
using EVSANO.FileStorage.Contracts.Model;
using EVSANO.FileStorage.FileSystem.Entities;
using EVSANO.FileStorage.FileSystem.Impl;
using EVSANO.FileStorage.FileSystem.Utils;
using Xunit;

namespace EVSANO.FileStorage.FileSystem.Tests
{
    public class FileSystemFileManagerTests : IDisposable
    {
        /// <summary>
        /// A new Guid for each instance keeps tests from sharing files. The "N" format has no
        /// dashes.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _storage;
        private readonly InMemoryDataStore _dataStore = new InMemoryDataStore();
        private readonly IFileManager _fileManager;

        public FileSystemFileManagerTests()
        {
            // A directory that does not exist yet: the manager creates it on first use.
            _storage = Path.Combine(_root, "storage");
            // The same _dataStore is handed to the manager, so the tests can inspect records
            // directly.
            _fileManager = new FileSystemFileManager(_dataStore, Options.Create(new ApplicationCustomSettings { FileStorageDirectory = _storage }));
        }

        public void Dispose()
        {
            // Some tests never write to disk, and Directory.Delete throws on a directory that does
            // not exist.
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        /// <summary>
        /// Every file gets the same three bytes, so tests tell files apart by name and id.
        /// </summary>
        private static FileDataModel Data(string name, FileAccessType accessType = FileAccessType.Public, string authorId = null, string roleIds = null) =>
            new FileDataModel { FileName = name, Bytes = new byte[] { 1, 2, 3 }, AccessType = accessType, AuthorId = authorId, RoleIds = roleIds };

        /// <summary>
        /// The expected disk path is the hash of the id's string form, directly in the storage
        /// directory. The original file name never appears on disk.
        /// </summary>
        private string DiskPath(Guid id) => Path.Combine(_storage, Hasher.GetHash(id.ToString()));

        [Fact]
        public async Task CreateAsync_KeepsRecordAndWritesBytesUnderHashedName()
        {
            // Taking the time before the call lets InRange check the stamp that the store sets on
            // insert.
            var before = DateTime.Now;
            var created = await _fileManager.CreateAsync(Data("a.txt", FileAccessType.Private, "alice"));

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(DiskPath(created.Id)));
            // The store keys on the entity's runtime type and id, so the lookup must ask for
            // BinaryFile with a Guid key; any other type gives null.
            Assert.Equal("a.txt", (await _dataStore.GetAsync<BinaryFile, Guid>(created.Id)).FileName);
            Assert.Equal(("a.txt", FileAccessType.Private, "alice"), (created.Name, created.AccessType, created.AuthorId));
            Assert.InRange(created.CreationTime, before, DateTime.Now);
        }

        [Fact]
        public async Task CreateAsync_List_StoresEachFile()
        {
            var created = await _fileManager.CreateAsync(new List<FileDataModel> { Data("a.txt"), Data("b.bin") });

            Assert.Equal(new[] { "a.txt", "b.bin" }, new[] { created[0].Name, created[1].Name });
            Assert.NotEqual(created[0].Id, created[1].Id);
            Assert.All(created, file => Assert.True(File.Exists(DiskPath(file.Id))));
        }

        [Fact]
        public async Task FindByIdAsync_ReturnsBytesAndSettings()
        {
            var created = await _fileManager.CreateAsync(Data("a.txt", FileAccessType.ForRoles, "alice", "user,admin"));

            // "admin" is one entry of "user,admin", so the ForRoles file is readable.
            var found = await _fileManager.FindByIdAsync(created.Id, roleId: "admin");

            Assert.Equal(new byte[] { 1, 2, 3 }, found.Bytes);
            // CreationTime must match the value from create, not the time of the read.
            Assert.Equal(("a.txt", FileAccessType.ForRoles, "alice", "user,admin", created.CreationTime),
                         (found.FileName, found.AccessType, found.AuthorId, found.RoleIds, found.CreationTime));
        }

        [Fact]
        public async Task UpdateAsync_ReplacesBytesAndSettingsAndReportsChangeTime()
        {
            var created = await _fileManager.CreateAsync(Data("a.txt", FileAccessType.Private, "alice"));
            var model = new FileDataModel { FileName = "b.bin", Bytes = new byte[] { 9 }, AccessType = FileAccessType.Public, AuthorId = "bob" };

            // The caller "alice" is the stored author of the Private file, so the update is
            // allowed. The model's "bob" becomes the new author.
            var updated = await _fileManager.UpdateAsync(created.Id, model, "alice");

            var entity = await _dataStore.GetAsync<BinaryFile, Guid>(created.Id);
            // The returned CreationTime is expected to equal the entity's ChangedTime, so it
            // reports when the file was updated.
            Assert.Equal(entity.ChangedTime, updated.CreationTime);
            Assert.Equal(("b.bin", FileAccessType.Public, "bob"), (updated.Name, updated.AccessType, updated.AuthorId));
            // The read needs no caller because the update made the file Public.
            Assert.Equal(new byte[] { 9 }, (await _fileManager.FindByIdAsync(created.Id)).Bytes);
        }

        [Fact]
        public async Task DeleteAsync_RemovesRecordAndLeavesBytesOnDisk()
        {
            var created = await _fileManager.CreateAsync(Data("a.txt"));

            await _fileManager.DeleteAsync(created.Id);

            // The read fails although the bytes remain on disk, so lookups are expected to depend
            // on the record, not the file.
            await Assert.ThrowsAsync<FileNotFoundException>(() => _fileManager.FindByIdAsync(created.Id));
            Assert.True(File.Exists(DiskPath(created.Id)));
        }

        [Fact]
        public void GetExtension_GivesExtensionEmptyOrNull()
        {
            // Only the last dot counts: "a.b.txt" gives ".txt", and a name without a dot gives an
            // empty string.
            Assert.Equal(".txt", new BinaryFile { FileName = "a.b.txt" }.GetExtension());
            Assert.Equal("", new BinaryFile { FileName = "readme" }.GetExtension());
            // A call on a null reference can only return null if GetExtension is an extension
            // method; an instance method would throw.
            Assert.Null(((BinaryFile)null).GetExtension());
        }

        [Fact]
        public void GetHash_IsStable32HexCharacters()
        {
            var hash = Hasher.GetHash("abc");

            // The hash is expected to be 32 lowercase hex characters, the same for the same input
            // and different when one character changes.
            Assert.Matches("^[0-9a-f]{32}$", hash);
            Assert.Equal(hash, Hasher.GetHash("abc"));
            Assert.NotEqual(hash, Hasher.GetHash("abd"));
        }

        /// <summary>
        /// The rows show the expected rules. Private matches the author regardless of case ("ALICE"
        /// against "alice"), and ForAuth needs a non-empty author. ForRoles compares whole
        /// comma-separated entries, so "admin" fails against "superadmin,admin-2", and a null role
        /// fails.
        /// </summary>
        [Theory]
        [InlineData(FileAccessType.Public, null, null, null, true)]
        [InlineData(FileAccessType.Private, "ALICE", null, null, true)]
        [InlineData(FileAccessType.Private, "bob", null, null, false)]
        [InlineData(FileAccessType.ForAuth, "anyone", null, null, true)]
        [InlineData(FileAccessType.ForAuth, "", null, null, false)]
        [InlineData(FileAccessType.ForRoles, null, "user,admin", "admin", true)]
        [InlineData(FileAccessType.ForRoles, null, "superadmin,admin-2", "admin", false)]
        [InlineData(FileAccessType.ForRoles, null, "user,admin", null, false)]
        public async Task FindByIdAsync_AppliesAccessRule(FileAccessType accessType, string authorId, string roleIds, string roleId, bool granted)
        {
            // Every file has "alice" as author, so only the row's caller and roles vary.
            var created = await _fileManager.CreateAsync(Data("a.txt", accessType, "alice", roleIds));

            // A local function lets both branches make the same call, and ThrowsAsync accepts it
            // as a Func<Task>.
            Task find() => _fileManager.FindByIdAsync(created.Id, authorId, roleId);

            if (granted)
                await find();
            else
                await Assert.ThrowsAsync<UnauthorizedAccessException>(find);
        }

        [Fact]
        public async Task UpdateAndDelete_CheckAccessAgainstStoredSettings()
        {
            var created = await _fileManager.CreateAsync(Data("a.txt", FileAccessType.Private, "alice"));

            // The model would make the file public, but the stored Private setting decides.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => _fileManager.UpdateAsync(created.Id, Data("b.bin"), "bob"));
            // Deleting as a non-author is refused as well. The read as "alice" then shows that
            // neither refused call changed the file.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => _fileManager.DeleteAsync(created.Id, "bob"));

            Assert.Equal("a.txt", (await _fileManager.FindByIdAsync(created.Id, "alice")).FileName);
        }

        [Fact]
        public async Task UnknownId_FindThrowsUpdateGivesNullDeleteDoesNothing()
        {
            var created = await _fileManager.CreateAsync(Data("a.txt"));

            // For an unknown id, a read throws FileNotFoundException, an update returns null
            // instead of throwing, and a delete completes without error.
            await Assert.ThrowsAsync<FileNotFoundException>(() => _fileManager.FindByIdAsync(Guid.NewGuid()));
            Assert.Null(await _fileManager.UpdateAsync(Guid.NewGuid(), Data("b.bin")));
            await _fileManager.DeleteAsync(Guid.NewGuid());

            // The existing file must be unaffected by the calls with unknown ids.
            Assert.Equal("a.txt", (await _fileManager.FindByIdAsync(created.Id)).FileName);
        }
    }
}
