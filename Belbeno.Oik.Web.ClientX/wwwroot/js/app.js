// The browser functions the web client calls through JS interop (Services/JsInterop.cs).
(function () {
    "use strict";

    let audio = null;

    window.GetBrowserLanguage = () => navigator.language || "ru-RU";

    window.SetCulture = (cultureName) => {
        document.documentElement.lang = cultureName;
        localStorage.setItem("belbeno-oik-web-culture", cultureName);
    };

    // The culture of the (Kendo-based) component scripts; the stand-ins format on the .NET side.
    window.SetKendoCulture = (cultureName) => {
        document.documentElement.dataset.kendoCulture = cultureName;
    };

    // Sounds are wwwroot/sounds/{name}.wav; a new sound stops the one playing.
    window.PlayAudioFile = (soundName) => {
        if (audio) {
            audio.pause();
        }
        audio = new Audio("sounds/" + soundName + ".wav");
        return audio.play().catch(() => { });
    };

    window.CopyToClipboard = (text) => navigator.clipboard.writeText(text);

    window.PasteFromClipboard = () => navigator.clipboard.readText();

    window.SaveContentAsFile = (filename, base64) => {
        const link = document.createElement("a");
        link.download = filename;
        link.href = "data:application/octet-stream;base64," + base64;
        document.body.appendChild(link);
        link.click();
        link.remove();
    };

    // Theme 0 light, 1 dark, 2 light grey high contrast.
    window.SetTheme = (themeId, isLight) => {
        const body = document.body;
        body.classList.remove("theme-light", "theme-dark", "theme-lightgray");
        body.classList.add(themeId === 1 ? "theme-dark" : themeId === 2 ? "theme-lightgray" : "theme-light");
        document.documentElement.classList.toggle("dark", !isLight);
    };

    window.SetGridFontFamily = (fontFamily) => {
        document.documentElement.style.setProperty("--grid-font-family", fontFamily);
    };

    window.GetGridRowAvgHeight = (gridId) => {
        const grid = document.getElementById(gridId);
        if (!grid) return -1;
        const rows = grid.querySelectorAll("tbody tr");
        if (rows.length === 0) return -1;
        let total = 0;
        rows.forEach(r => total += r.getBoundingClientRect().height);
        return total / rows.length;
    };

    window.ToggleCanvasUnackedPhase = (id, isPhaseOn) => {
        const el = document.getElementById(id);
        if (el) el.classList.toggle("unacked-phase-on", isPhaseOn);
    };

    window.SetCanvasCursor = (id, cursor) => {
        const el = document.getElementById(id);
        if (el) el.style.cursor = cursor;
    };

    // Keeps a tooltip near the point inside the window.
    window.EnsureCanvasTooltipPosition = (id, x, y) => {
        const el = document.getElementById(id);
        if (!el) return;
        const margin = 12;
        const rect = el.getBoundingClientRect();
        let left = x + margin;
        let top = y + margin;
        if (left + rect.width > window.innerWidth) left = Math.max(0, x - rect.width - margin);
        if (top + rect.height > window.innerHeight) top = Math.max(0, y - rect.height - margin);
        el.style.left = left + "px";
        el.style.top = top + "px";
    };

    window.ToggleMainMenu = (isVisible) => {
        const menu = document.getElementById("main-menu");
        if (menu) menu.classList.toggle("hidden", !isVisible);
    };

    // --- Excel dashboard: the workbook's sheets as tables (an .xlsx is a zip of XML parts). ---

    async function inflate(bytes) {
        const stream = new Blob([bytes]).stream().pipeThrough(new DecompressionStream("deflate-raw"));
        return new Uint8Array(await new Response(stream).arrayBuffer());
    }

    async function unzip(bytes) {
        const view = new DataView(bytes.buffer, bytes.byteOffset, bytes.byteLength);
        let eocd = bytes.length - 22;
        while (eocd >= 0 && view.getUint32(eocd, true) !== 0x06054b50) eocd--;
        if (eocd < 0) throw new Error("not a zip");
        const count = view.getUint16(eocd + 10, true);
        let p = view.getUint32(eocd + 16, true);
        const files = {};
        const decoder = new TextDecoder();
        for (let i = 0; i < count; i++) {
            const method = view.getUint16(p + 10, true);
            const size = view.getUint32(p + 20, true);
            const nameLen = view.getUint16(p + 28, true);
            const extraLen = view.getUint16(p + 30, true);
            const commentLen = view.getUint16(p + 32, true);
            const offset = view.getUint32(p + 42, true);
            const name = decoder.decode(bytes.subarray(p + 46, p + 46 + nameLen));
            const localNameLen = view.getUint16(offset + 26, true);
            const localExtraLen = view.getUint16(offset + 28, true);
            const start = offset + 30 + localNameLen + localExtraLen;
            const data = bytes.subarray(start, start + size);
            files[name] = method === 8 ? inflate(data) : Promise.resolve(data);
            p += 46 + nameLen + extraLen + commentLen;
        }
        return files;
    }

    function columnIndex(ref) {
        let n = 0;
        for (const c of ref.replace(/\d+/g, "")) n = n * 26 + (c.charCodeAt(0) - 64);
        return n - 1;
    }

    async function readXml(files, name) {
        if (!files[name]) return null;
        return new DOMParser().parseFromString(new TextDecoder().decode(await files[name]), "application/xml");
    }

    window.InitSpreadsheet = async (id, fileBytes) => {
        const host = document.getElementById(id);
        if (!host) return;
        const bytes = typeof fileBytes === "string"
            ? Uint8Array.from(atob(fileBytes), c => c.charCodeAt(0))
            : new Uint8Array(fileBytes);
        const files = await unzip(bytes);
        const shared = [];
        const sst = await readXml(files, "xl/sharedStrings.xml");
        if (sst) sst.querySelectorAll("si").forEach(si => shared.push(Array.from(si.querySelectorAll("t")).map(t => t.textContent).join("")));
        const workbook = await readXml(files, "xl/workbook.xml");
        const sheetNames = workbook ? Array.from(workbook.querySelectorAll("sheet")).map(s => s.getAttribute("name")) : [];
        host.innerHTML = "";
        const sheetFiles = Object.keys(files).filter(n => /^xl\/worksheets\/sheet\d+\.xml$/.test(n))
            .sort((a, b) => parseInt(a.match(/\d+/)[0]) - parseInt(b.match(/\d+/)[0]));
        for (let i = 0; i < sheetFiles.length; i++) {
            const sheet = await readXml(files, sheetFiles[i]);
            const title = document.createElement("h3");
            title.textContent = sheetNames[i] || sheetFiles[i];
            host.appendChild(title);
            const table = document.createElement("table");
            table.className = "spreadsheet";
            sheet.querySelectorAll("sheetData row").forEach(row => {
                const tr = document.createElement("tr");
                const cells = [];
                row.querySelectorAll("c").forEach(c => {
                    const v = c.querySelector("v");
                    const inline = c.querySelector("is t");
                    let text = inline ? inline.textContent : v ? v.textContent : "";
                    if (c.getAttribute("t") === "s" && v) text = shared[parseInt(v.textContent)] || "";
                    cells[columnIndex(c.getAttribute("r") || "A")] = text;
                });
                for (let k = 0; k < cells.length; k++) {
                    const td = document.createElement("td");
                    td.textContent = cells[k] ?? "";
                    tr.appendChild(td);
                }
                table.appendChild(tr);
            });
            host.appendChild(table);
        }
    };

    window.DestroySpreadsheet = (id) => {
        const host = document.getElementById(id);
        if (host) host.innerHTML = "";
    };
})();
