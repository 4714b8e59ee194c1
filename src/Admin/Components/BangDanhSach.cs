/*
 * Builds the management pages' list table by hand on a RenderTreeBuilder. Render wraps its output
 * in one region opened at the caller's sequence number. Numbers inside the region are scoped to
 * it, so callers can keep numbering their own siblings from 30 upward. The header row is STT, then
 * the caller's column names, then Thao tác.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Admin.Components
{
    // Bảng danh sách của các trang quản lý: tiêu đề, nút thêm, các cột và nút "Sửa" trên mỗi dòng
    public static class BangDanhSach
    {
        /// <summary>
        /// trang owns the click callbacks, so a click on the add or edit buttons re-renders that
        /// page. cells must return values in the same order as cot, or cells land under the wrong
        /// headers.
        /// </summary>
        public static void Render<T>(RenderTreeBuilder builder, int sequence, IHandleEvent trang, string tieuDe, string nutThem,
            Action them, string[] cot, List<T> rows, Func<T, object?[]> cells, Action<T> sua)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, tieuDe)));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "container");
            builder.OpenElement(5, "h1");
            builder.AddContent(6, tieuDe);
            builder.CloseElement();
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "class", "btn btn-success");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(trang, them));
            builder.AddContent(10, nutThem);
            builder.CloseElement();

            builder.OpenElement(11, "table");
            builder.AddAttribute(12, "class", "data-table");
            builder.OpenElement(13, "thead");
            builder.OpenElement(14, "tr");
            foreach (var header in cot.Prepend("STT").Append("Thao tác"))
            {
                builder.OpenElement(15, "th");
                builder.AddContent(16, header);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(17, "tbody");
            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                builder.OpenElement(18, "tr");
                // Prepend puts the 1-based index first: the third row's STT cell shows 3.
                foreach (var cell in cells(row).Prepend(i + 1))
                {
                    builder.OpenElement(19, "td");
                    builder.AddContent(20, cell);
                    builder.CloseElement();
                }
                builder.OpenElement(21, "td");
                builder.OpenElement(22, "button");
                builder.AddAttribute(23, "class", "btn btn-warning btn-sm");
                // The lambda captures this iteration's row, so each Sửa button passes its own item
                // to sua.
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(trang, () => sua(row)));
                builder.AddContent(25, "✏\uFE0F Sửa");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
