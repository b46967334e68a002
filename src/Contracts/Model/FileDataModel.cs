/*
 * Carries a file's name, bytes and access settings into create or update and back out of a read.
 * The tests write RoleIds as comma-separated roles.
 */
using System;
using EVSANO.FileStorage.Contracts.Enums;

namespace EVSANO.FileStorage.Contracts.Model
{
    public class FileDataModel
    {
        public string         FileName     { get; set; }
        public byte[]         Bytes        { get; set; }
        public FileAccessType AccessType   { get; set; }
        public string         AuthorId     { get; set; }
        public string         RoleIds      { get; set; }
        public DateTime       CreationTime { get; set; }
    }
}
