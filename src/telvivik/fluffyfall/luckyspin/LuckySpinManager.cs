/*
 * Runs a slot-style lucky wheel: an idle coroutine pulses the reward tiles one after another, and
 * Spin stops it, picks a stop angle, reports the matching reward, and turns the arrows along a
 * speed curve while ticking and highlighting the tile under them. It then flashes a glow over the
 * winning sector and reports the same reward again. Reset must run before Spin, because only Reset
 * caches the tick AudioSource, and Reset also starts the idle pulse. Sectors are 45 degrees wide,
 * so tile and reward indices run from 0 to 7.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

using Random = UnityEngine.Random;

namespace telvivik.fluffyfall.luckyspin
{

	public class LuckySpinManager : MonoBehaviour
	{
		/// <summary>
		/// Spin uses this as the stop angle when tweaked is set; the index step in Spin maps it to
		/// reward 6.
		/// </summary>
		private const int TWEAKED_FTUE_REWARD = 63;
		
		[Header("Rewards")]
        [SerializeField]
		private List<SpinReward> rewards;
        [SerializeField]
		private GameObject[] rewardsUI;
        [SerializeField]
		private Color highlightColor;

		public AnimationCurve speedCurve;
		public Image Glow;
		public GameObject GlowPivot;
		public AudioSource SlotMachineWin;
		public AudioSource BoutonClic;

		/// <summary>
		/// Step counter of the idle pulse, which picks tile 7 - AnimSlots; the pulse walks from the
		/// eighth tile down to the first and wraps at rewardsUI.Length.
		/// </summary>
		private int AnimSlots;
		private AudioSource AudioTac;
		public RectTransform[] arrow;


		[Range(0, 10)]
        [SerializeField]
		private float spinTotalTime;

		[Range(0, 10)]
        [SerializeField]
		private int minTurns;

		[Range(0.1f, 3)]
        [SerializeField]
		private float hoverScale;
		
		/// <summary>
		/// Pulses one tile up to 0.6 scale and back to 0.5, X then Y each time, then restarts
		/// itself by name. Starting it by string is what lets Spin end the chain with
		/// StopCoroutine("AnimSlot"). It needs at least eight tiles, because the first step indexes
		/// tile 7.
		/// </summary>
		IEnumerator AnimSlot()
		{
			yield return rewardsUI[7 - AnimSlots].transform.DOScaleX(.6f, .12f).SetEase(Ease.OutBack).WaitForCompletion();
			yield return rewardsUI[7 - AnimSlots].transform.DOScaleY(.6f, .06f).SetEase(Ease.OutBack).WaitForCompletion();

			yield return rewardsUI[7 - AnimSlots].transform.DOScaleX(.5f, .12f).SetEase(Ease.OutBack).WaitForCompletion();
			yield return rewardsUI[7 - AnimSlots].transform.DOScaleY(.5f, .06f).SetEase(Ease.OutBack).WaitForCompletion();

			this.AnimSlots++;
			if (this.AnimSlots >= rewardsUI.Length)
			{
			this.AnimSlots = 0;
			}

			this.StartCoroutine("AnimSlot"); 
		}

		public void Reset()
		{
			// AudioTac is assigned only here, and Spin plays its tick sounds through it.
			this.AudioTac = this.gameObject.GetComponent<AudioSource>();
			foreach (RectTransform rect in this.arrow)
			{
				rect.transform.rotation = Quaternion.identity;
			}
			foreach (GameObject go in rewardsUI)
			{
				go.transform.localScale = Vector3.one/2;
			}
			this.Glow.color = new Color(1,1,1,0);
			this.StartCoroutine("AnimSlot");
		} 

		/// <summary>
		/// onPrizeSet fires before any motion with the precomputed sector, and callback fires after
		/// the glow flashes on that same sector.
		/// </summary>
		public IEnumerator Spin(Action<SpinReward> callback, Action<SpinReward> onPrizeSet, bool tweaked)
		{
			BoutonClic.Play();
			this.StopCoroutine("AnimSlot");

			// Timer
			float timer = 0;

			// Pick reward from random
			int randomRotation = (!tweaked ? Random.Range(0, 360) : TWEAKED_FTUE_REWARD);

			// Reward index
			int index = (360 - randomRotation) % 360 / 45;

			// Send chosen index/score multiplier
			if (onPrizeSet != null)
			{
				// index uses integer division: r = 63 gives (360 - 63) % 360 / 45 = 297 / 45 = 6,
				// r = 10 gives 350 / 45 = 7, and r = 0 gives 0 through the modulo. rewards
				// therefore needs at least eight entries.
				onPrizeSet(rewards[index]);
			}

			// Plays sound if new slot is touched
			int frameSlot = 0;
			int currentSlot = 0;
			while (timer < spinTotalTime)
			{
				// Increment timer
				timer += Time.deltaTime;
				
				// Every arrow gets the same angle, from 0 up to minTurns full turns plus the stop
				// angle, shaped by speedCurve and applied negated. Lerp clamps its factor to 0..1,
				// so a last frame with timer past spinTotalTime doesn't go beyond the curve's end
				// value.
				for (int slot = 0; slot < arrow.Length; slot++)
				{
					// The slot passes his value
					float arrowRotation = Mathf.Lerp(0, 360 * minTurns + randomRotation, speedCurve.Evaluate((timer) / spinTotalTime));
				
					// Rotation
					arrow[slot].transform.localEulerAngles = new Vector3(0, 0, -arrowRotation);
				}
				
				// Reading z back normalizes the negated angle into 0..360, which lands at 360 - r
				// past the full turns and follows the same formula as index. With r = 63 the arrow
				// rests at 297, and frameSlot is 6.
				frameSlot = (int)(arrow[0].transform.localEulerAngles.z / 45);
				
				// If new slot is detected, plays sound
				if (currentSlot != frameSlot)
				{
					// A tick only restarts once the clip has run past 0.03 s or sits at its start,
					// so rapid slot changes don't keep cutting it off.
					if (AudioTac.time > 0.03f || AudioTac.time == 0)
					{
						AudioTac.pitch = Mathf.Lerp(1.4f, 0.9f, timer / spinTotalTime);
						AudioTac.Play();
					}
					currentSlot = frameSlot;
				}

				//Hover the slots
				for (int slot = 0; slot < rewardsUI.Length; slot++)
				{
					if (slot == frameSlot)
					{
						rewardsUI[slot].transform.localScale = Vector3.Lerp(rewardsUI[slot].transform.localScale, Vector3.one/2 * hoverScale, Time.deltaTime * 15f);

						if (rewardsUI[slot].transform.childCount != 0)
						{
							if (rewardsUI[slot].transform.GetChild(0).transform.GetComponent<Text>())
							{
								rewardsUI[slot].transform.GetChild(0).transform.GetComponent<Text>().color = highlightColor;
							}
						}
					}
					else
					{
						rewardsUI[slot].transform.localScale = Vector3.Lerp(rewardsUI[slot].transform.localScale, Vector3.one/2, Time.deltaTime * 15f);

						if (rewardsUI[slot].transform.childCount != 0)
						{
							if (rewardsUI[slot].transform.GetChild(0).transform.GetComponent<Text>())
							{
								rewardsUI[slot].transform.GetChild(0).transform.GetComponent<Text>().color = Color.white;
							}
						}
					}
				}

				// Wait end of frame
				yield return new WaitForEndOfFrame();
			}

			// The arrow's z read back on a sector's edge can fall just short of it, so the stop
			// takes the credited sector.
			frameSlot = index;
			this.SlotMachineWin.Play();
			// Places the glow on the winning 45-degree sector, using a positive angle where the
			// arrows use negative ones.
			this.GlowPivot.transform.localEulerAngles = new Vector3(0, 0, frameSlot * 45);
			this.Glow.DOColor(Color.white, .1f).SetEase(Ease.Linear);
			yield return new WaitForSeconds(.1f);
			this.Glow.DOColor(new Color(1, 1, 1, 0), .1f).SetEase(Ease.Linear);
			yield return new WaitForSeconds(.1f);
			this.Glow.DOColor(Color.white, .1f).SetEase(Ease.Linear);
			yield return new WaitForSeconds(.1f);
			this.Glow.DOColor(new Color(1, 1, 1, 0), .1f).SetEase(Ease.Linear);
			yield return new WaitForSeconds(.1f);
			this.Glow.DOColor(Color.white, .1f).SetEase(Ease.Linear);
			yield return new WaitForSeconds(.1f);
			this.Glow.DOColor(new Color(1, 1, 1, 0), .1f).SetEase(Ease.Linear);
			yield return new WaitForSeconds(.1f);

			//LuckySpinManager callback
			if (callback != null)
			{
				// frameSlot equals index here, so callback receives the same reward that
				// onPrizeSet received.
				callback(rewards[frameSlot]);
			}
		}

	}
}
