/*
 * Hands out pooled carts in order and moves them from offscreen to a waiting position and then a
 * ready one. _currentCart counts the carts handed out, and the ready, waiting and offscreen carts
 * sit 2, 1 and 0 places behind it. AdvanceWaitingCarts plays each cart's move and then advances
 * the count, so the same getters return the next carts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MirrorMachineCartGenerator : MonoBehaviour {

	private const int CART_COUNT = 16;

	[SerializeField]
	private GameObject _cartPrefab;

	[SerializeField]
	private List<MirrorMachineCartAnimationController> _cartPool;

	/// <summary>
	/// Number of carts handed out so far. The getters read the pool relative to it.
	/// </summary>
	private int _currentCart = 0;

	public void InitCartGenerator()
	{
		for (int i = 0; i < _cartPool.Count; i++)
		{
			 MirrorMachineCartAnimationController cart = _cartPool[i];

			// Appends each cart's pool index to its name.
			cart.name = cart.name + "_" + i;
		}


	}

	public void AllocateInitialCarts()
	{
		StartCoroutine( AllocateFirstCarts() );
	}

	private IEnumerator AllocateFirstCarts()
	{
		MirrorMachineCartAnimationController firstCart = GetNextCart();
		if (firstCart != null)
		{
			// The first cart goes to position2 and the second to position1, half a second apart.
			firstCart.GoToAndPlay("enter", "position2");
			yield return new WaitForSeconds(0.5f);
		}

		MirrorMachineCartAnimationController secondCart = GetNextCart();

		if (secondCart != null)
		{
			secondCart.GoToAndPlay("enter", "position1");
		}
	}
	public MirrorMachineCartAnimationController GetReadyCart()
	{
		
		// Returns null when the offset falls outside the pool. After AllocateInitialCarts the
		// count is 2, so ready is cart 0, waiting is cart 1 and offscreen is cart 2.
		int index = _currentCart - 2;
		if (index > _cartPool.Count - 1 || index < 0)
			return null;

		return _cartPool [index];
	}

	public MirrorMachineCartAnimationController GetWaitingCart()
	{
		
		int index = _currentCart - 1;
		if (index > _cartPool.Count - 1 || index < 0)
			return null;

		return _cartPool [index];
	}

	public MirrorMachineCartAnimationController GetOffscreenCart()
	{
		
		int index = _currentCart;
		if (index > _cartPool.Count - 1 || index < 0)
			return null;

		return _cartPool [index];
	}

	public void AdvanceWaitingCarts()
	{
		MirrorMachineCartAnimationController cart = GetWaitingCart();
		if (cart != null)
		{
			cart.GoToAndPlay("position1", "position2");
		}
		
		cart = GetOffscreenCart();
		if (cart != null)
		{
			cart.GoToAndPlay("enter", "position1");
		}

		GetNextCart();
	}

	public  MirrorMachineCartAnimationController GetNextCart()
	{
		if (_currentCart > _cartPool.Count - 1)
		{
			// Keeps counting past the pool's end so the offsets used by the getters stay in step.
			_currentCart++;
			return null;
		}

		MirrorMachineCartAnimationController ret = _cartPool[_currentCart];
		_currentCart++;
		return ret;

	}

	/// <summary>
	/// Reads the pool directly, without the range check the getters apply.
	/// </summary>
	public MirrorMachineCartAnimationController GetCartAtIndex(int index)
	{
		return _cartPool[index];
	}
}
