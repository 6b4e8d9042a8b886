// The ticker's scroller. content holds the entries' HTML, div is the ticker's box and delay the
// milliseconds that each entry stays. The shown entry scrolls up out of the box while the next one
// comes in from below, in order and round again; while the pointer is over the box it waits.
function pausescroller(content, div, delay) {
    var shown = document.createElement("div");
    var next = document.createElement("div");
    var index = 0;
    var hover = false;
    div.innerHTML = "";
    div.appendChild(shown);
    div.appendChild(next);
    shown.innerHTML = content[0];
    next.style.top = "100%";
    div.onmouseover = function () { hover = true; };
    div.onmouseout = function () { hover = false; };

    function scroll() {
        if (hover) {
            setTimeout(scroll, 100);
            return;
        }
        index = (index + 1) % content.length;
        next.innerHTML = content[index];
        var distance = Math.max(div.clientHeight, shown.offsetHeight);
        var offset = distance;
        var timer = setInterval(function () {
            if (hover)
                return;
            offset = Math.max(offset - 2, 0);
            shown.style.top = (offset - distance) + "px";
            next.style.top = offset + "px";
            if (offset == 0) {
                clearInterval(timer);
                var done = shown;
                shown = next;
                next = done;
                next.style.top = "100%";
                setTimeout(scroll, delay);
            }
        }, 20);
    }
    setTimeout(scroll, delay);
}
