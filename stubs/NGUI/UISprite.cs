// Stand-in for NGUI's UISprite (the library is not available): a widget showing a sprite of an
// atlas. Nothing is drawn; it keeps the widget's values.
public class UISprite : UIBasicSprite
{
}
