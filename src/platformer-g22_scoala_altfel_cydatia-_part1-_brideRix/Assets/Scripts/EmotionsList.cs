/*
 * Holds two public integer emotion indices and has no behaviour of its own.
 */
using UnityEngine;

public class EmotionsList : MonoBehaviour {

	public int emotion1Index;
	public int emotion2Index;
}
