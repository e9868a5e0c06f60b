// The browser functions the web admin calls (Services/JsInterop.cs).
function byId(id) { return document.getElementById(id); }

window.GetElementHeight = id => byId(id)?.getBoundingClientRect().height ?? 0;
window.GetElementWidth = id => byId(id)?.getBoundingClientRect().width ?? 0;
window.SetElementWidth = (id, width) => { const e = byId(id); if (e) e.style.width = width + 'px'; };

function gridRows(gridId) { return byId(gridId)?.querySelectorAll('tbody tr') ?? []; }
window.GetGridRowAvgHeight = gridId => {
  const rows = gridRows(gridId);
  if (rows.length === 0) return 0;
  let total = 0;
  rows.forEach(r => total += r.getBoundingClientRect().height);
  return total / rows.length;
};
window.GetGridContainerHeight = gridId => byId(gridId)?.getBoundingClientRect().height ?? 0;
window.GetGridPagerHeight = gridId => byId(gridId)?.querySelector('.k-pager, .k-grid-pager')?.getBoundingClientRect().height ?? 0;
// How many rows fit into the grid's container below its header and above its pager.
window.CalculateGridPageSize = gridId => {
  const grid = byId(gridId);
  if (!grid) return 10;
  const rowHeight = window.GetGridRowAvgHeight(gridId) || 32;
  const header = grid.querySelector('thead')?.getBoundingClientRect().height ?? 0;
  const free = grid.getBoundingClientRect().height - header - window.GetGridPagerHeight(gridId);
  return Math.max(1, Math.floor(free / rowHeight));
};
window.ScrollIntoView = id => byId(id)?.scrollIntoView({ block: 'nearest' });
window.TriggerFileDownload = (fileName, url) => {
  const a = document.createElement('a');
  a.href = url;
  a.download = fileName ?? '';
  document.body.appendChild(a);
  a.click();
  a.remove();
};
window.SpellcheckOff = () => document.querySelectorAll('input, textarea').forEach(e => e.spellcheck = false);
// Places an absolutely positioned element at the left of a base element (plus an offset).
window.SetAbsolutesRelativeLeftPosition = (baseId, absoluteId, offset) => {
  const base = byId(baseId), abs = byId(absoluteId);
  if (base && abs) abs.style.left = (base.getBoundingClientRect().left + offset) + 'px';
};
// Whether the element reaches below the window (a drop-down then opens upwards).
window.IsOutOfBounds = id => {
  const e = byId(id);
  return !!e && e.getBoundingClientRect().bottom > window.innerHeight;
};
window.ClickElement = e => e?.click();
window.Blur = () => document.activeElement?.blur();
function digitsOnly(e) { if (e.key.length === 1 && !/[0-9]/.test(e.key)) e.preventDefault(); }
window.PreventNonNumericInput = (id, remove) => {
  const e = byId(id);
  if (!e) return;
  if (remove) e.removeEventListener('keydown', digitsOnly); else e.addEventListener('keydown', digitsOnly);
};
window.GetBrowserDimensions = () => ({ width: window.innerWidth, height: window.innerHeight });
