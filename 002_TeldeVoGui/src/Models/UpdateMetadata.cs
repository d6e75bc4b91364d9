namespace TeldeVo.Gui.Models
{
    /// <summary>
    /// Typage des champs métier lus depuis le JSON.
    /// </summary>
    public class UpdateMetadata
    {
        /// <summary>
        /// Filled by case-insensitive JSON binding, and fields absent from the JSON stay null.
        /// </summary>
        public string Application { get; set; }

        public string LatestVersion { get; set; }

        public string DownloadUrl { get; set; }
    }
}
