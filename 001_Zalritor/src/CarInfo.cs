/*
 * Holds per-car numbers, flags and a nickname as public fields, with no behaviour of its own.
 */
using UnityEngine;

public class CarInfo : MonoBehaviour
{
    public int actorID;
    public int killsWon;
    public int rankWon;
    public double rankWonElapsedTime;
    public int xpEarned;
    public int curXP;
    public int curLevel;
    public bool isBot;
    public bool isClient;
    public string nickname = "";
}
