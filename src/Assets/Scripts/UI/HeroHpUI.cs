/*
 * Splits hero HP over two bars: 0.6 fills only the first bar to 0.6, while 1.4 fills the first
 * fully and the second to 0.4.
 */
using UnityEngine;

public class HeroHpUI : HeroHpView 
{
    public UISprite hp1;
    public UISprite hp2;

    public override void SetHp(float hp) 
    {
        hp1.fillAmount = hp > 1f ? 1f : hp; 
        hp2.fillAmount = hp > 1f ? hp - 1f : 0f;
    }

}
