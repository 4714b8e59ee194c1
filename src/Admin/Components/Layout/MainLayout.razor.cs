/*
 * Layout that draws a navigation bar from the static menu table, then the routed page's Body
 * inside a main element. Each entry becomes a link whose href is its relative path, followed by "
 * | ". The last link therefore also gets a trailing separator.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Admin.Components.Layout
{
    public class MainLayout : LayoutComponentBase
    {
        /// <summary>
        /// Pairs of relative path and label. Their order here is the order of the links in the bar.
        /// </summary>
        private static readonly (string DuongDan, string Ten)[] menu =
        {
            ("quanlysanpham", "Sản phẩm"),
            ("them-mon-an", "Thêm món ăn"),
            ("quanlydanhmuc", "Danh mục"),
            ("quanlykhachhang", "Khách hàng"),
            ("quanlynhanvien", "Nhân viên"),
            ("quanlychucvu", "Chức vụ"),
            ("thongke", "Thống kê"),
            ("banhang", "Bán hàng"),
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "menu");
            foreach (var (duongDan, ten) in menu)
            {
                builder.OpenElement(2, "a");
                builder.AddAttribute(3, "href", duongDan);
                builder.AddContent(4, ten);
                builder.CloseElement();
                builder.AddContent(5, " | ");
            }
            builder.CloseElement();
            builder.OpenElement(6, "main");
            builder.AddContent(7, Body);
            builder.CloseElement();
        }
    }
}
