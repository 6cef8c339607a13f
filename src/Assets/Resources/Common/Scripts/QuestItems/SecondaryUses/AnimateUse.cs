using UnityEngine;

//For use with everything that only requires a secondary use to trigger an animation.
public class AnimateUse : SecondaryUse
{
    public AnimateLocalPosition animateLocalPos;

    public AnimateLocalRotation animateLocalRot;

    public override void Awake()
    {
        isDefault = false;
    }

    public override void Use()
    {
        PlayUseSounds();

        if(animateLocalPos != null)
        {
            if (!animateLocalPos.IsAnimating())
            {
                animateLocalPos.StartAnimating();
            }
        }

        if(animateLocalRot != null)
        {
            if (!animateLocalRot.IsAnimating())
            {
                animateLocalRot.StartAnimating();
            }           
        }
    }
}
