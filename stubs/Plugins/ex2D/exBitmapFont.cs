// Stand-in for the ex2D asset's exBitmapFont (stubs/Plugins): no font files, so every printable character has the same fixed advance.
public class exBitmapFont
{
	public class CharInfo
	{
		public int xadvance;
	}

	public const int GlyphAdvance = 10;
	public const float LineHeight = 20f;

	internal static readonly exBitmapFont Placeholder = new exBitmapFont();

	public float lineHeight = LineHeight;

	public CharInfo GetCharInfo(int _Id)
	{
		if (_Id < 32)
		{
			return null;
		}
		CharInfo Info = new CharInfo();
		Info.xadvance = GlyphAdvance;
		return Info;
	}
}
