/*
 * Drives the animated clip for one launched entree. UpdateEntree copies the flags, picks the
 * starting frame range and sets each child layer of "pizzaContainer" visible by one flag test.
 * PlayAnimation plays a labelled range and runs a callback at its "_end" label. FollowPath tweens
 * the object along a named iTween path and runs one stored callback when the follower reports
 * completion.
 */
using UnityEngine;
using pumpkin.swf;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using pumpkin.tweener;
using System;

public class PizzaPassEntreeViewSWF : SortedEntityAnimationController
{
  /// <summary>
  /// Its own copy, made in UpdateEntree, so later changes to the machine's entree do not reach it;
  /// only the flag fields are copied, so its topping counts stay at zero.
  /// </summary>
  public PizzaPassEntree Entree;

  private TweenPathFollower follower;

  Action tweenCompleteCallback;

  public enum EntreeLayers
  {
    cream_mc,
    extras_mc,
    chocolate_mc,
    icecream_base_mc,
    pineapple_mc,
    peppers_mc,
    pepperoni_mc,
    mushrooms_mc,
    cheese_mc,
    pizza_base_mc
  }

  public int[] depth;

  public TweenPathFollower Follower
  {
    get
    {
      // Fetched from the same GameObject on first read, unless a value was assigned through the
      // setter.
      if (follower == null)
      {
        follower = GetComponent<TweenPathFollower>();
      }
      return follower;
    }
    set
    {
      follower = value;
    }
  }

  protected override void Start()
  {
    Clip.zWorldOffset = -1000.0f;
    // Sorting is applied again here; the machine controller also calls it right after setting the
    // layer fields.
    UpdateLayerSorting();
  }

  public void UpdateSymbolForFeetType(int footType)
  {
  }

  public void UpdateEntree(PizzaPassEntree entree, bool needsImmediateVisible)
  {
    Entree = new PizzaPassEntree();
    Entree.pizzaToppingsFlags = entree.pizzaToppingsFlags;
    Entree.sundaeToppingsFlags = entree.sundaeToppingsFlags;

    // Start the Pizza in the right location
    if (needsImmediateVisible)
    {
      // The machine controller passes true, so launched entrees start on the "visible" range.
      GoToAndPlay(Clip.getFrameLabel("visible"), Clip.getFrameLabel("visible_end"));
    }
    else
    {
      GoToAndPlay(Clip.getFrameLabel("pizzaZeroPosition"), Clip.getFrameLabel("pizzaZeroPosition_end"));
    }

    // Update the slice layers
    Clip.getChildByName("pizzaContainer").getChildByName(EntreeLayers.pizza_base_mc.ToString()).visible = true;
    // Child names come from EntreeLayers member names through ToString, so each member must match
    // a child of "pizzaContainer" exactly. Flags are read from the argument, which holds the same
    // bits as the copy.
    Clip.getChildByName("pizzaContainer").getChildByName(EntreeLayers.cheese_mc.ToString()).visible = entree.HasPizzaToppings(PizzaPass_PizzaToppings.CHEESE);
    Clip.getChildByName("pizzaContainer").getChildByName(EntreeLayers.mushrooms_mc.ToString()).visible = entree.HasPizzaToppings(PizzaPass_PizzaToppings.MUSHROOM);
    Clip.getChildByName("pizzaContainer").getChildByName(EntreeLayers.pepperoni_mc.ToString()).visible = entree.HasPizzaToppings(PizzaPass_PizzaToppings.PEPPERONI);
    Clip.getChildByName("pizzaContainer").getChildByName(EntreeLayers.peppers_mc.ToString()).visible = entree.HasPizzaToppings(PizzaPass_PizzaToppings.PEPPER);
    Clip.getChildByName("pizzaContainer").getChildByName(EntreeLayers.pineapple_mc.ToString()).visible = entree.HasPizzaToppings(PizzaPass_PizzaToppings.PINEAPPLE);
    // The ice-cream base follows the puzzle level through DoesWantSundae, not a sundae flag.
    Clip.getChildByName("pizzaContainer").getChildByName(EntreeLayers.icecream_base_mc.ToString()).visible = entree.DoesWantSundae;
    Clip.getChildByName("pizzaContainer").getChildByName(EntreeLayers.chocolate_mc.ToString()).visible = entree.HasSundaeToppings(PizzaPass_SundaeToppings.FUDGE);
    Clip.getChildByName("pizzaContainer").getChildByName(EntreeLayers.cream_mc.ToString()).visible = entree.HasSundaeToppings(PizzaPass_SundaeToppings.WHIP);
    Clip.getChildByName("pizzaContainer").getChildByName(EntreeLayers.extras_mc.ToString()).visible = entree.HasSundaeToppings(PizzaPass_SundaeToppings.SPRINKLES);
  }

  public void PlayAnimation(string animationStartLabel, Action callbackOnLanding)
  {
    string endAnimationLabel = animationStartLabel + "_end";
    // addFrameScript runs on every call; for a start label X, the callback fires when the clip
    // reaches X_end, and a null callback is skipped.
    Clip.addFrameScript(endAnimationLabel, (CEvent e) =>
    {
      if (callbackOnLanding != null)
      {
        callbackOnLanding();
      }
    });
    GoToAndPlay(Clip.getFrameLabel(animationStartLabel), Clip.getFrameLabel(endAnimationLabel));
  }

  public void FollowPath(string pathName, Action onCompleteCallback)
  {
    // Only one callback is held, so a second call before completion replaces the first.
    tweenCompleteCallback = onCompleteCallback;
    Follower.OnTweenComplete += OnTweenCompleteCallback;
    Follower.TweenAlongPath(iTweenPath.GetPath(pathName), 1.0f);
  }

  void OnTweenCompleteCallback()
  {
    if (tweenCompleteCallback != null)
    {
      tweenCompleteCallback();
    }
    Follower.ClearAllCallbacks();
  }
}
