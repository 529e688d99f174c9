/*
 * Plain data holder that pairs a tag and a TransitionNode with loop counters.
 */
using UnityEngine;

public class TargetNode {
    public string tag;
    public TransitionNode node;
    public bool resetLoop = false;
    public int loop;
    public int loopCount;
}
