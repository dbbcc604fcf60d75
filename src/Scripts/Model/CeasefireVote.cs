/*
 * A Vote subtype for ceasefires that passes the voter and the agreement flag unchanged to Vote.
 */
using ScottGarland;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;

public class CeasefireVote : Vote
{
	public CeasefireVote(object voter, bool isAgreed)
		: base(voter, isAgreed)
	{
	}
}
