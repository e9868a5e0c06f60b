// Stand-in for SkiaSharp.Views.Blazor's script: tells .NET the CSS size of a canvas view's element, now and on
// every change, so it can paint a surface of that size.
export function observe(el, dotnet) {
  const report = () => {
    const r = el.getBoundingClientRect();
    dotnet.invokeMethodAsync('OnSizeChanged', r.width, r.height, window.devicePixelRatio || 1);
  };
  const ro = new ResizeObserver(report);
  ro.observe(el);
  el.__skObserver = ro;
  report();
}
export function unobserve(el) { if (el && el.__skObserver) { el.__skObserver.disconnect(); delete el.__skObserver; } }
