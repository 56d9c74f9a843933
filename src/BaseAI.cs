/*
 * A MonoBehaviour whose Start and Update contain no statements.
 */
using UnityEngine;

public class BaseAI : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
