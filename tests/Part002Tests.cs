using Xunit;

public class Part002Tests
{
	// Blend (from 002 PixelBuffer.BlendAndComposite.cs) weighs the foreground by amount / 1024 and
	// the background by the rest, channel by channel. Foreground B 200, G 100, R 0; background B 0,
	// G 100, R 200. At amount 100: blue 200 * 100 / 1024 = 19.5 -> 19, green 100 * 100 / 1024 +
	// 100 * 924 / 1024 = 100, red 200 * 924 / 1024 = 180.5 -> 180, alpha left 0. Only amount 1024
	// copies the foreground whole.
	[Fact]
	public unsafe void BlendWeighsTheForegroundByAmountOver1024()
	{
		PooledBitmap foreground = PooledBitmap.CreateWithFormat(0u, 2, 1, 0xFF0064C8u);
		PooledBitmap background = PooledBitmap.CreateWithFormat(0u, 2, 1, 0xFFC86400u);
		PooledBitmap target = PooledBitmap.CreateBlank(0u, 2, 1);
		Assert.True(target.Blend(foreground, background, 100));
		Assert.Equal(0x00B46413u, PixelBuffer.PixelsOf(target)[1]);
		Assert.True(target.Blend(foreground, background, 1024));
		Assert.Equal(0xFF0064C8u, PixelBuffer.PixelsOf(target)[1]);
	}
}
