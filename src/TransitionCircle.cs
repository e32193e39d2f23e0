/*
 * Plays a two-circle scene transition by tweening each circle material's "_FadeIn" value.
 * StartTransition fades the inner circle to 0.93 over 0.75s, and the outer circle to 1 from 0.5s
 * to 1.0s. When the sequence completes it starts the async scene load, runs the callback and sets
 * loading. Update then waits for load progress to reach 0.9 and calls EndTransition once.
 * EndTransition snaps the inner circle to 0, then after 0.5s fades the outer circle out over 1s
 * and clears isActive. With a null scene no load starts, so the caller must call EndTransition
 * itself.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System;

public class TransitionCircle : UnitySingleton<TransitionCircle>
{   
    public MeshRenderer innerCircleRend;
    public MeshRenderer outerCircleRend;

	Material innerCircleMat;
	Material outerCircleMat;
	AsyncOperation ao;
	bool loading, isDone;

	public bool isActive = false;

    protected override void Awake()
    {
        base.Awake();
    }

	void Start()
	{
		// Reading .material gives each renderer its own material instance, so the fade values here
		// do not change other objects that share the material.
		innerCircleMat = innerCircleRend.material;
		outerCircleMat = outerCircleRend.material;
	}

    public void StartTransition(string scene, Action onEndStartTransition = null)
    {
		isActive = true;
		isDone = false;
		ao = null;
		
		var seq = DOTween.Sequence();
		seq.Append(DOTween.To(() => innerCircleMat.GetFloat("_FadeIn"), x => innerCircleMat.SetFloat("_FadeIn", x), 0.93f, 0.75f));
		seq.Insert(0.5f, DOTween.To(() => outerCircleMat.GetFloat("_FadeIn"), x => outerCircleMat.SetFloat("_FadeIn", x), 1f, 0.5f)).OnComplete(() => 
		{
			if(scene != null)
				ao = SceneManager.LoadSceneAsync(scene);
			
			if(onEndStartTransition != null)
				onEndStartTransition();

			loading = true;
		});
    }

	public void EndTransition()
	{
		innerCircleMat.SetFloat("_FadeIn", 0);

		DOVirtual.DelayedCall(0.5f, ()=>
		{
			DOTween.To(() => outerCircleMat.GetFloat("_FadeIn"), x => outerCircleMat.SetFloat("_FadeIn", x), 0, 1).OnComplete(()=>
			{
				isActive = false;
			});
		});
	}
    
	void Update () 
    {
		if(!loading)
			return;

        // Unity's async load reports about 0.9 once loading is finished. isDone makes
        // EndTransition run only once per transition.
        if (!isDone && ao != null && ao.progress >= 0.9f && !isDone)
        {
            isDone = true;
			EndTransition();
        }
	}

}
