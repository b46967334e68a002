// Stand-in for EVSANO.DataAccess's BaseEntity<TKey>: only the members the file storage uses.
using System;

namespace EVSANO.DataAccess.Impl
{
    public abstract class BaseEntity<TKey>
    {
        public virtual TKey     Id           { get; set; }
        public virtual DateTime CreationTime { get; set; }
        public virtual DateTime ChangedTime  { get; set; }
    }
}
