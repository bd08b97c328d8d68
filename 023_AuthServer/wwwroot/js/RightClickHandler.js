// No context menu on the elements marked data-prevent-contextmenu="true".
document.addEventListener("contextmenu", function (e) {
    if (e.target.closest && e.target.closest('[data-prevent-contextmenu="true"]')) {
        e.preventDefault();
    }
});
