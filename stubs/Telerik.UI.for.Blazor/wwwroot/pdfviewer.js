// Stand-in for Telerik's PDF viewer script: shows PDF bytes (base64) in a frame through a blob URL.
export function show(frame, base64) {
  const bin = atob(base64);
  const bytes = new Uint8Array(bin.length);
  for (let i = 0; i < bin.length; i++) bytes[i] = bin.charCodeAt(i);
  if (frame.__pdfUrl) URL.revokeObjectURL(frame.__pdfUrl);
  frame.__pdfUrl = URL.createObjectURL(new Blob([bytes], { type: 'application/pdf' }));
  frame.src = frame.__pdfUrl;
}
