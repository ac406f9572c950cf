// Script module of the searchable dropdowns. The newer components import it with a version query;
// SearchableMultiDropdownWithSelectAll calls window.DotNetHelper before its import, so a host page also
// loads this file once with a module script tag.

const listeners = new Map();
const dotNetHelpers = new Map();

window.DotNetHelper ??= {
    setDotNetHelper: (dotNetHelper, id) => dotNetHelpers.set(id, dotNetHelper)
};

function listen(key, target, type, handler) {
    unlisten(key);
    target.addEventListener(type, handler);
    listeners.set(key, () => target.removeEventListener(type, handler));
}

function unlisten(key) {
    listeners.get(key)?.();
    listeners.delete(key);
}

const toggleMenu = id => dotNetHelpers.get(id)?.invokeMethodAsync("ToggleMenuBlazor");

export function init(control, id, dotNetHelper) {
    const menu = document.getElementById(id + "-menu");
    if (!menu) return;

    listen("toggle-" + id, menu, "toggle", e => {
        const isOpen = e.newState === "open";
        if (isOpen) {
            const searchBox = document.getElementById("searchBox-" + id);
            if (searchBox?.hasAttribute("data-sd-clear-on-open")) searchBox.value = "";
            searchBox?.focus();
        }
        dotNetHelper.invokeMethodAsync("SetMenuOpenBlazor", isOpen);
    });
}

export function hide(id) {
    document.getElementById(id + "-menu")?.hidePopover();
}

export function clearSearchBox(id) {
    const searchBox = document.getElementById("searchBox-" + id);
    if (searchBox) searchBox.value = "";
}

export function dispose(id) {
    unlisten("toggle-" + id);
}

export function buttonClickEvent(button, id, remove) {
    if (remove) return unlisten("button-" + id);

    listen("button-" + id, button, "click", e => {
        if (!e.target.classList.contains(id + "-clear-selection-btn")) toggleMenu(id);
    });
}

export function clickOutsideHandler(menu, id, remove) {
    if (remove) return unlisten("outside-" + id);

    listen("outside-" + id, document, "click", e => {
        if (!document.getElementById(id + "-dropdown")?.contains(e.target)) toggleMenu(id);
    });
}
