/*
 * Builds a 256-entry gamma ramp for each colour channel from a stored per-channel gamma and one
 * shared brightness factor, and writes it to the device context with SetDeviceGammaRamp. Each
 * setter stores its value first, then rewrites the whole table and returns whether the write
 * succeeded. Stored values are kept even when the write fails.
 */
using System;
using static Vanara.PInvoke.Gdi32;

namespace GarmeVan.Modules.Displays
{
    public class GammaRampController
    {
        private readonly Vanara.PInvoke.HDC hdc;
        /// <summary>
        /// Red, green and blue at indexes 0, 1 and 2, where 1.0 gives a linear curve.
        /// </summary>
        private readonly float[] gammas;
        private float brightness;

        public GammaRampController(Vanara.PInvoke.HDC hdc)
        {
            this.hdc = hdc;
            gammas = new[] { 1.0f, 1.0f, 1.0f };
            brightness = 1.0f;
        }

        public bool SetGamma(float gammaRed, float gammaGreen, float gammaBlue)
        {
            gammas[0] = gammaRed;
            gammas[1] = gammaGreen;
            gammas[2] = gammaBlue;
            return TryUpdateTable();
        }

        public float GetBrightness()
        {
            return brightness;
        }

        public bool SetBrightness(float brightness)
        {
            this.brightness = brightness;
            return TryUpdateTable();
        }

        private bool TryUpdateTable()
        {
            ushort[,] table = new ushort[3, 256];
            for (var i = 0; i < 3; i++)
            {
                for (var j = 0; j < 256; j++)
                {
                    // From https://www.codeproject.com/Articles/1186/How-to-Gamma-Correct-the-Monitor-via-the-Display-H
                    double brightness = Math.Pow(j / 256.0, 1.0 / gammas[i]) * 65535.0 + 0.5;

                    // Adjust to the actual brightness
                    brightness *= this.brightness;

                    if (brightness > 65535) brightness = 65535;
                    if (brightness < 0) brightness = 0;
                    table[i, j] = (ushort)brightness;
                }
            }

            return SetDeviceGammaRamp(hdc, table);
        }
    }
}
