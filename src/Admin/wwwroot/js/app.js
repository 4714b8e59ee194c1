// Xem ảnh lớn trên trang; bấm vào để đóng
window.imageGallery = {
    showLightbox: function (src) {
        var nen = document.createElement("div");
        nen.className = "lightbox";
        nen.style.cssText = "position:fixed;inset:0;z-index:2000;display:flex;align-items:center;justify-content:center;background:rgba(0,0,0,.8);cursor:pointer";
        var anh = document.createElement("img");
        anh.src = src;
        anh.style.cssText = "max-width:90%;max-height:90%";
        nen.appendChild(anh);
        nen.onclick = function () { nen.remove(); };
        document.body.appendChild(nen);
    }
};
