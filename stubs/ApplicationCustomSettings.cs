// Stand-in for EVSANO.Core's application settings: only the setting the file storage reads.
namespace EVSANO.Core.Settings
{
    public class ApplicationCustomSettings
    {
        public string FileStorageDirectory { get; set; }
    }
}
