using Admin.Service.IService;
using API.Models.ViewModels;
using Microsoft.AspNetCore.Components.Forms;

namespace Admin.Service
{
    public class UploadService : IUploadService
    {
        private const long KichThuocToiDa = 10 * 1024 * 1024;
        private readonly IWebHostEnvironment _env;

        public UploadService(IWebHostEnvironment env)
        {
            _env = env;
        }

        // Lưu ảnh vào wwwroot/uploads
        public async Task<UploadResult> UploadImageAsync(IBrowserFile file)
        {
            var thuMuc = Path.Combine(_env.WebRootPath, "uploads");
            Directory.CreateDirectory(thuMuc);
            var tenFile = Guid.NewGuid().ToString("N") + Path.GetExtension(file.Name);
            await using (var luu = File.Create(Path.Combine(thuMuc, tenFile)))
            {
                await file.OpenReadStream(KichThuocToiDa).CopyToAsync(luu);
            }
            return new UploadResult { Url = "/uploads/" + tenFile, FileName = file.Name };
        }
    }
}
