// Stand-in for NGUI's UISlicedSprite: a sprite drawn nine-sliced; same state as UISprite.
public class UISlicedSprite : UISprite
{
}
