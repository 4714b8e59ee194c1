/*
 * Uploads a browser-selected image file and returns its URL and name.
 */
using API.Models.ViewModels;
using Microsoft.AspNetCore.Components.Forms;

namespace Admin.Service.IService
{
    public interface IUploadService
    {
        Task<UploadResult> UploadImageAsync(IBrowserFile file);
    }
}
