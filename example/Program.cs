/*
 * Reads every file named after the storage directory argument into memory, stores them in one
 * batch through a file-system file manager, then reads each one back by id. For each file it
 * prints the id, name, extension, byte count and creation time. Records are kept in an in-memory
 * store, so they last only for this run. The program exits with 1 when there are too few arguments
 * and with 0 otherwise.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using EVSANO.Core.Settings;
using EVSANO.DataAccess.Impl;
using EVSANO.FileStorage.Contracts.Interfaces;
using EVSANO.FileStorage.Contracts.Model;
using EVSANO.FileStorage.FileSystem.Entities;
using EVSANO.FileStorage.FileSystem.Impl;

namespace EVSANO.FileStorage.FileSystem.Example
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // A storage directory plus at least one file is needed, because args[0] is the
            // directory and the rest are inputs.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- STORAGE_DIR FILE...");
                return 1;
            }

            // Options.Create wraps the settings so they can be passed where IOptions is expected.
            // FileStorageDirectory says where the bytes are written.
            IFileManager fileManager = new FileSystemFileManager(
                new InMemoryDataStore(),
                Options.Create(new ApplicationCustomSettings { FileStorageDirectory = args[0] }));

            // ToList reads every input before CreateAsync runs, so one unreadable path throws and
            // nothing is stored. Only the bare name is kept: "/tmp/a.txt" becomes "a.txt".
            var created = await fileManager.CreateAsync(args.Skip(1)
                                                            .Select(path => new FileDataModel
                                                                            {
                                                                                FileName = Path.GetFileName(path),
                                                                                Bytes    = File.ReadAllBytes(path)
                                                                            })
                                                            .ToList());

            foreach (var model in created)
            {
                // The lookup passes no author or role. It still succeeds because AccessType was
                // never set and so defaults to Public.
                var file = await fileManager.FindByIdAsync(model.Id);
                // A throwaway BinaryFile is built only to call GetExtension on the stored name.
                var extension = new BinaryFile { FileName = file.FileName }.GetExtension();

                Console.WriteLine($"{model.Id}  {file.FileName}  {extension}  {file.Bytes.Length} bytes  {file.CreationTime:yyyy-MM-dd HH:mm:ss}");
            }

            return 0;
        }
    }
}
