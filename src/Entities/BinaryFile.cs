/*
 * Defines the stored record for an uploaded file: a name, an access type, an author id and role
 * ids under a Guid key. The key is generated when the object is built, and an extension helper
 * reads the extension from the file name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using EVSANO.DataAccess.Impl;
using EVSANO.FileStorage.Contracts.Enums;

namespace EVSANO.FileStorage.FileSystem.Entities
{
    public class BinaryFile : BaseEntity<Guid>
    {
        public BinaryFile()
        {
            // The Id is set here, before any save, so a path derived from it can be computed
            // before the record is stored.
            Id = Guid.NewGuid();
        }

        [Required]
        public virtual string         FileName   { get; set; }
        public virtual byte[]         Bytes      { get; set; }
        [Required]
        public virtual FileAccessType AccessType { get; set; }
        public virtual string         AuthorId   { get; set; }
        public virtual string         RoleIds    { get; set; }
    }

    public static class BinaryFileExtension
    {
        /// <summary>
        /// A null file gives a null name, and Path.GetExtension then returns null rather than
        /// throwing.
        /// </summary>
        public static string GetExtension(this BinaryFile file) => Path.GetExtension(file?.FileName);
    }
}
