// On submit, the pressed spinner button shows its spinner and the form's buttons are disabled.
document.addEventListener("submit", function (e) {
    var button = e.submitter;
    if (button && button.getAttribute("data-button") === "spinner") {
        var parts = button.children;
        if (parts.length > 1) {
            parts[0].classList.add("d-none");
            parts[1].classList.remove("d-none");
        }
    }
    setTimeout(function () {
        e.target.querySelectorAll("button").forEach(function (b) { b.disabled = true; });
    }, 0);
});
