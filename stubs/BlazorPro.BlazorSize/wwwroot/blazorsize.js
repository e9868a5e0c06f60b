// Stand-in for BlazorPro.BlazorSize's script: reports the browser window size to .NET.
let handler = null;
export function getSize() { return { width: window.innerWidth, height: window.innerHeight }; }
export function listen(dotnet, delayMs) {
  let timer = null;
  handler = () => {
    clearTimeout(timer);
    timer = setTimeout(() => dotnet.invokeMethodAsync('RaiseOnResized', getSize()), delayMs);
  };
  window.addEventListener('resize', handler);
}
export function cancel() { if (handler) window.removeEventListener('resize', handler); handler = null; }
