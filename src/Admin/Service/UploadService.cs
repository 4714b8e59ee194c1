/*
 * Stores an image picked in the browser under the web root's uploads folder and returns its site
 * path. The lowercased extension is matched against a fixed list. A matching file is saved under a
 * new Guid name, so files that share a name do not overwrite each other, while FileName keeps the
 * name the browser sent.
 */
using Admin.Service.IService;
using API.Models.ViewModels;
using Microsoft.AspNetCore.Components.Forms;

namespace Admin.Service
{
    public class UploadService : IUploadService
    {
        /// <summary>
        /// 10 * 1024 * 1024 = 10485760 bytes; OpenReadStream throws once a file is larger than
        /// this.
        /// </summary>
        private const long KichThuocToiDa = 10 * 1024 * 1024;
        private static readonly string[] DuoiAnh = { ".jpg", ".jpeg", ".png", ".gif", ".webp", ".bmp" };
        private readonly IWebHostEnvironment _env;

        public UploadService(IWebHostEnvironment env)
        {
            _env = env;
        }

        // Lưu ảnh vào wwwroot/uploads; tệp không phải ảnh thì không lưu (kết quả không có Url)
        public async Task<UploadResult> UploadImageAsync(IBrowserFile file)
        {
            var duoi = Path.GetExtension(file.Name).ToLowerInvariant();
            if (!DuoiAnh.Contains(duoi))
            {
                return new UploadResult { FileName = file.Name };
            }
            var thuMuc = Path.Combine(_env.WebRootPath, "uploads");
            // CreateDirectory does nothing when the folder already exists, so running it on every
            // upload is harmless.
            Directory.CreateDirectory(thuMuc);
            var tenFile = Guid.NewGuid().ToString("N") + duoi;
            await using (var luu = File.Create(Path.Combine(thuMuc, tenFile)))
            await using (var doc = file.OpenReadStream(KichThuocToiDa))
            {
                await doc.CopyToAsync(luu);
            }
            return new UploadResult { Url = "/uploads/" + tenFile, FileName = file.Name };
        }
    }
}
