/*
 * Result of an image upload: the file's URL and name.
 */
namespace API.Models.ViewModels
{
    public class UploadResult
    {
        public string Url { get; set; } = "";
        public string FileName { get; set; } = "";
    }
}
