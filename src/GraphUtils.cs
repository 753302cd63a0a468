/*
 * Chooses grid spacing for a plotted range and scales images to a new size. GridDivision lowers a
 * candidate step through factors of 10, 5 and 2 using DecreaseDiv, moving to the next lower power
 * of ten after factor 2. IncreaseDiv gives the reverse step. ResizeImage draws an image into a new
 * bitmap.
 */
using System;
using System.Drawing;

/// <summary>
/// Graph utilities class.
/// </summary>
public class GraphUtils
{
    /// <summary>
    /// Grids the division.
    /// </summary>
    /// <returns>The division.</returns>
    /// <param name="range">Range.</param>
    /// <param name="target_divs">Target divs.</param>
    /// <param name="tsample">Tsample.</param>
    public static double GridDivision(double range, int target_divs, double tsample)
    {
        // Zero, negative and tiny ranges return a fixed small step, so Log10 never sees a
        // non-positive value.
        if (range < 1e-9)
        {
            return 1e-9;
        }

        // The first step is close to the range itself: for range 100, power_10 is 1 and result is
        // 100, giving one division.
        int power_10 = (int)Math.Round(Math.Log10(range) - 1);

        int fact_10 = 10;

        double result = Math.Pow(10, power_10)*fact_10;
        double result2 = result;

        int divs1  = (int)(range/result);

        // Each pass saves the previous candidate in result, so the step returned is the one just
        // before the first that reaches target_divs. For range 100 with target 5, it tries 50,
        // then 20, and returns 50.
        while (divs1 < target_divs)
        {
            result = result2;

            fact_10 = DecreaseDiv(fact_10);
            if (fact_10 == 1)
            {
                fact_10 = 10;
                power_10 = power_10 - 1;
            }

            result2 = Math.Pow(10, power_10) * fact_10;

            divs1 = (int)(range / result2);
        }

        return result;
    }

    /// <summary>
    /// Decreases the div.
    /// </summary>
    /// <returns>The div.</returns>
    /// <param name="fact">Fact.</param>
    public static int DecreaseDiv(int fact)
    {
        if (fact >= 10)
        {
            return 5;
        }

        if (fact >= 5)
        {
            return 2;
        }

        return 1;
    }

    /// <summary>
    /// Increases the div.
    /// </summary>
    /// <returns>The div.</returns>
    /// <param name="fact">Fact.</param>
    public static int IncreaseDiv(int fact)
    {
        if (fact <= 1)
        {
            return 2;
        }

        if (fact <= 2)
        {
            return 5;
        }

        return 10;
    }

    /// <summary>
    /// Resizes the image.
    /// </summary>
    /// <returns>The image.</returns>
    /// <param name="image">Image.</param>
    /// <param name="size">Size.</param>
    public static System.Drawing.Image ResizeImage(System.Drawing.Image image, System.Drawing.Size size)
    {
        // The image is stretched to fill size without keeping its aspect ratio.
        Bitmap bitmap = new Bitmap(size.Width, size.Height);
        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            graphics.DrawImage(image, new Rectangle(0, 0, size.Width, size.Height));
        }

        return bitmap;
    }
}
