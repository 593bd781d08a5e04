// image_effects.fx - contrast/brightness pixel shader for ContrastBrightnessEffect (WPF ShaderEffect).
//
// The shipped image_effects.ps next to this file was NOT produced by a compiler: it was encoded by hand
// from the Direct3D 9 shader bytecode format (version token, instruction / destination / source parameter
// tokens, end token; little-endian DWORDs, no CTAB constant-table comment block). It contains exactly the
// ps_2_0 instruction stream below, token for token (67 DWORDs, 268 bytes):
//
//   ps_2_0                                    ffff0200
//   def c0, 0.5, 0.02, -50, 0                 05000051 a00f0000 3f000000 3ca3d70a c2480000 00000000
//   dcl t0.xy                                 0200001f 80000000 b0030000
//   dcl_2d s0                                 0200001f 90000000 a00f0800
//   texld r0, t0, s0                          03000042 800f0000 b0e40000 a0e40800
//   mul r1.w, r0.w, c0.x                      03000005 80080001 80ff0000 a0000000
//   mad r1.w, r1.w, -c2.x, r1.w               04000004 80080001 80ff0001 a1000002 80ff0001
//   mad r1.xyz, r0, c2.x, r1.w                04000004 80070001 80e40000 a0000002 80ff0001
//   max r1.xyz, r1, c0.w                      0300000b 80070001 80e40001 a0ff0000
//   min r1.xyz, r1, r0.w                      0300000a 80070001 80e40001 80ff0000
//   mov r2.w, c1.x                            02000001 80080002 a0000001
//   add r2.w, r2.w, c0.z                      03000002 80080002 80ff0002 a0aa0000
//   mul r2.w, r2.w, c0.y                      03000005 80080002 80ff0002 a0550000
//   mad r1.xyz, r2.w, r0.w, r1                04000004 80070001 80ff0002 80ff0000 80e40001
//   max r1.xyz, r1, c0.w                      0300000b 80070001 80e40001 a0ff0000
//   min r0.xyz, r1, r0.w                      0300000a 80070000 80e40001 80ff0000
//   mov oC0, r0                               02000001 800f0800 80e40000
//   (end)                                     0000ffff
//
// On Windows with the DirectX SDK, `fxc /T ps_2_0 /E main /Fo image_effects.ps image_effects.fx` rebuilds
// the .ps from this source. fxc chooses its own instruction order and adds a CTAB comment block, so its
// bytes will differ from the hand encoding, but it computes the same function.
//
// What it computes (input colour is premultiplied: c = s * a for straight colour s):
//   k   = 0.5*a - 0.5*a*Contrast                      (= 0.5*a*(1 - Contrast))
//   t   = clamp(c.rgb * Contrast + k, 0, a)           contrast about mid-grey; Contrast 1 = unchanged
//   out = clamp(t + a * (Brightness - 50) * 0.02, 0, a)
//   out.a = a                                          (alpha unchanged)
// In straight-alpha terms: s' = clamp(clamp((s - 0.5)*Contrast + 0.5, 0, 1) + (Brightness - 50)/50, 0, 1).
// Brightness 50 with Contrast 1 returns the input exactly; Brightness 0 gives black and 100 gives white
// (at the pixel's own alpha) whatever the contrast. Clamping to [0, a] keeps the premultiplied colour valid.
//
// Registers (must match ContrastBrightnessEffect.cs):
//   s0 = Input (sampler), c1 = Brightness (0..100, 50 = unchanged), c2 = Contrast (multiplier, 1 = unchanged).

sampler2D Input : register(s0);
float Brightness : register(c1);
float Contrast : register(c2);

float4 main(float2 uv : TEXCOORD) : COLOR
{
    float4 color = tex2D(Input, uv);        // premultiplied colour
    float a = color.a;

    // Contrast about mid-grey: premultiplied mid-grey is 0.5 * a.
    float halfA = 0.5 * a;
    float3 rgb = color.rgb * Contrast + (halfA - halfA * Contrast);
    rgb = min(max(rgb, 0.0), a);

    // Brightness: offset of (Brightness - 50) / 50, scaled by alpha for premultiplied colour.
    float offset = (Brightness - 50.0) * 0.02;
    rgb = min(max(rgb + offset * a, 0.0), a);

    return float4(rgb, a);
}
