/*
 * Helpers for drawing graphs: GridDivision picks a grid step from the 10, 5, 2 series for an axis
 * range, DecreaseDiv and IncreaseDiv move along that series, and ResizeImage redraws an image into
 * a new bitmap of the requested size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class GraphUtils
{
	static public double GridDivision(double range, int target_divs, double tsample)
	{
		if (range < 1e-9) return 1e-9;
		int exp10 = (int)Math.Round(Math.Log10(range) - 1);
		const int GRID_MULTIPLIER = 10;
		int div = GRID_MULTIPLIER;
		var div_val = Math.Pow(10, exp10) * div;
		double div_old = div_val;
		int n_div = (int)(range / div_val);
		// The step shrinks by 10, 5 and 2 per decade, and the last step that still gave fewer than
		// target_divs is returned. For range 37 and target 5, steps 100, 50, 20 and 10 give 0, 0,
		// 1 and 3 divisions, then 5 gives 7, so 10 is returned.
		while (n_div < target_divs)
		{
			div_old = div_val;
			div = DecreaseDiv(div);
			if (div == 1) { div = GRID_MULTIPLIER; exp10--; }
			div_val = Math.Pow(10, exp10) * div;
			n_div = (int)(range / div_val);
		}
		return div_old;
	}

	static public int DecreaseDiv(int fact)
	{
		if (fact >= 10) return 5;
		if (fact >= 5) return 2;
		return 1;
	}

	static public int IncreaseDiv(int fact)
	{
		if (fact <= 1) return 2;
		if (fact <= 2) return 5;
		return 10;
	}

	static public Image ResizeImage(System.Drawing.Image image, Size size)
	{
		Bitmap newImage = new Bitmap(size.Width, size.Height);
		using (Graphics gr = Graphics.FromImage(newImage))
		{
			gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
			gr.DrawImage(image, new Rectangle(0, 0, size.Width, size.Height));
		}

		return newImage;
	}
}
