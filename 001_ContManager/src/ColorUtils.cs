/*
 * Helpers that build System.Drawing colors from three inputs: a hex text of six digits, an HSL
 * triple whose parts are held in 0..1 by the HSL class setters, and an alpha, hue, saturation and
 * brightness set. Each method is static and stands alone, so they share no state and need no call
 * order. The HSL and AHSB conversions both find a high and a low channel level from saturation and
 * lightness. They then place the hue between those levels, and they differ in how they pick each
 * channel from the hue.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace ContManager
{
    internal class ColorUtils
    {
        /// <summary>
        /// Конвертирует шестнадцатиричный текст - 0хAABBCC -> Color()
        /// </summary>
        public static Color StringToColor(string paramValue)
        {
            // Only the last six characters are kept, so a prefix such as "0x" is dropped:
            // "0x1A2B3C" becomes "1A2B3C". Text shorter than six characters makes Substring throw.
            if(paramValue.Length>6)
                paramValue=paramValue.Substring(paramValue.Length-6,6);
            // Each pair of characters is read as a hex byte: "1A2B3C" gives R=26, G=43, B=60.
            int R = int.Parse(paramValue.Substring(0, 2), NumberStyles.AllowHexSpecifier);
            int G = int.Parse(paramValue.Substring(2, 2), NumberStyles.AllowHexSpecifier);
            int B = int.Parse(paramValue.Substring(4, 2), NumberStyles.AllowHexSpecifier);
            return Color.FromArgb(R, G, B);
        }

        /// <summary>
        /// Конвертирование HSL значения в RGB значение.
        /// http://drafts.csswg.org/css3-color/#hsl-color
        /// H - диапазон цветов (от красного, до фиолетового)
        /// S - диапазон насыщенности белым цветом
        /// L - диапазон яркости
        /// </summary>
        public static Color HSL_to_RGB(HSL hsl)
        {
            double r = 0;
            double g = 0;
            double b = 0;
            double temp2 = 0;
            double temp3 = 0;

            // Zero lightness is black whatever the hue and saturation are.
            if (hsl.L == 0)
                r = g = b = 0;
            else
            {
                // With no saturation the hue does not matter, and each channel equals the
                // lightness.
                if (hsl.S == 0)
                    r = g = b = hsl.L;
                else
                {
                    // temp3 is the highest channel level the colour can reach. For lightness above
                    // one half it is lowered so that it never passes 1.
                    temp3 = (hsl.L <= 0.5) ? hsl.L*(1.0f + hsl.S) : hsl.L + hsl.S - hsl.L*hsl.S;
                    // temp2 is the lowest level, the mirror of temp3 around the lightness. For
                    // example, L=0.5 and S=1 give temp3=1 and temp2=0.
                    temp2 = 2*hsl.L - temp3;

                    // The red, green and blue channels sample the same hue curve at offsets of
                    // +1/3, 0 and -1/3 of the hue circle.
                    double[] temp = new[]
                                        {
                                            hsl.H + (1d/3d),
                                            hsl.H,
                                            hsl.H - (1d/3d)
                                        };

                    double[] clr = new double[] {0, 0, 0};
                    for (int i = 0; i < 3; i++)
                    {
                        // Offsets that fall outside 0..1 wrap around the hue circle, so -1/3
                        // becomes 2/3.
                        if (temp[i] < 0)
                            temp[i] += 1f;
                        if (temp[i] > 1)
                            temp[i] -= 1f;

                        // The curve has four pieces: it rises from temp2 to temp3 over the first
                        // sixth, stays at temp3 up to one half, falls back to temp2 by two thirds,
                        // and then stays at temp2. For H=0, S=1, L=0.5, red samples 1/3 and gets
                        // 1, green samples 0 and gets 0, and blue samples 2/3 and gets 0, so the
                        // result is pure red.
                        if (6*temp[i] < 1)
                            clr[i] = temp2 + (temp3 - temp2)*temp[i]*6f;
                        else if (2*temp[i] < 1)
                            clr[i] = temp3;
                        else if (3*temp[i] < 2)
                            clr[i] = (temp2 + (temp3 - temp2)*((2d/3d) - temp[i])*6f);
                        else
                            clr[i] = temp2;
                    }
                    r = clr[0];
                    g = clr[1];
                    b = clr[2];
                }
            }
            // The cast truncates, so a level of 0.5 becomes 127, not 128.
            return Color.FromArgb((int) (255*r), (int) (255*g), (int) (255*b));
        }

        /// <summary>
        /// Создает цвет по представлению в AHSL
        /// </summary>
        /// <param name="a">Канал прозрачности от 0 до 255</param>
        /// <param name="h">Компонент тона в град от 0.0 до 360.0</param>
        /// <param name="s">Компонент насыщенности от 0.0 до 1.0</param>
        /// <param name="b">Компонент яркости от 0.0 до 1.0</param>
        /// <returns>Созданный цвет</returns>
        /// <remarks>Реализует интерфейс математической модели AHSB, описанной на http://ru.wikipedia.org/wiki/AHSB</remarks>
        public static Color ColorFromAhsb(int a, float h, float s, float b)
        {
            // Each component is checked against its documented range, and a value outside it
            // throws ArgumentOutOfRangeException naming that parameter.
            if (0 > a || 255 < a)
            {
                throw new ArgumentOutOfRangeException("a", a, "conv-err");
            }

            if (0f > h || 360f < h)
            {
                throw new ArgumentOutOfRangeException("h", h, "conv-err");
            }

            if (0f > s || 1f < s)
            {
                throw new ArgumentOutOfRangeException("s", s, "conv-err");
            }

            if (0f > b || 1f < b)
            {
                throw new ArgumentOutOfRangeException("b", b, "conv-err");
            }
            // Если s=0, то результирующий цвет есть серый, если s=1, то результирующий цвет - чистый
            if (0f == s)
            {
                // Convert.ToInt32 rounds half to even, so b=0.5 gives a grey of 128 in each
                // channel.
                return Color.FromArgb(a, Convert.ToInt32(b * 255), Convert.ToInt32(b * 255), Convert.ToInt32(b * 255));
            }
            else
            {
                // Вспомогательные переменные:
                float max;
                float min;
                float mid;
                // Высчитываем max и min согласно алгоритму
                if (0.5 < b)
                {
                    // Above half brightness, max is b+s-b*s and min is 2b-max, which keeps both
                    // levels inside 0..1.
                    max = b - b * s + s;
                    min = b + b * s - s;
                }
                else
                {
                    // At half brightness or below, the levels spread evenly around b: max is
                    // b(1+s) and min is b(1-s).
                    max = b + b * s;
                    min = b - b * s;
                }

                // Диапазон (0..6)
                int range = (int)Math.Floor(h / 60);

                // Hues from 300 up are moved to just below zero so that sector 5 uses the same
                // falling form as the other odd sectors.
                if (300f <= h)
                {
                    h -= 360f;
                }
                h /= 60f;
                // This shift puts h into 0..1 for even sectors and into -1..0 for odd sectors. For
                // example, h=90 gives sector 1 and 1.5-2 = -0.5.
                h -= 2 * (float)Math.Floor((float)((range + 1) % 6) / (float)2);

                // Вычисляем mid, согласно алгоритму
                if (0 == range % 2)
                {
                    // In even sectors, mid rises from min toward max as the hue moves through the
                    // sector.
                    mid = h * (max - min) + min;
                }
                else
                {
                    // In odd sectors h is negative, so mid falls from max toward min. With h=90,
                    // s=1 and b=0.5, max is 1 and min is 0, so mid is 0.5, and the result is (128,
                    // 255, 0).
                    mid = min - h * (max - min);
                }

                int maxVal = Convert.ToInt32(max * 255.0f);
                int midVal = Convert.ToInt32(mid * 255.0f);
                int minVal = Convert.ToInt32(min * 255.0f);

                // The sector decides which channel gets max, mid and min. h=360 gives sector 6,
                // which goes to the default case along with sector 0.
                switch (range)
                {
                    case 1:
                        return Color.FromArgb(a, midVal, maxVal, minVal);
                    case 2:
                        return Color.FromArgb(a, minVal, maxVal, midVal);
                    case 3:
                        return Color.FromArgb(a, minVal, midVal, maxVal);
                    case 4:
                        return Color.FromArgb(a, midVal, minVal, maxVal);
                    case 5:
                        return Color.FromArgb(a, maxVal, minVal, midVal);
                    default:
                        // Sector 0, and h=360, put red at max and green rising at mid.
                        return Color.FromArgb(a, maxVal, midVal, minVal);
                }
            }
        }
    }
}
