/*
 * Shows one of several MovieTexture clips, on this object's MeshRenderer material or on its
 * RawImage depending on the inspector mode. Playback is driven from the keyboard: S toggles
 * between play and pause, and Q stops the clip. N stops the current clip and switches to the next
 * one, wrapping to the first. Each clip is set to loop when it becomes current.
 */
using UnityEngine;
using UnityEngine.UI;

public class MovieTest : MonoBehaviour
{
    private enum Mode
    {
        Plane,
        RawImage
    };

    [SerializeField] private Mode mode = Mode.Plane;
    [SerializeField] private MovieTexture[] movies;

    /// <summary>
    /// Index of the current clip, kept within the bounds of movies by the wrap in the N branch.
    /// </summary>
    private int num;

	// Use this for initialization
	void Start ()
    {
        num = 0;
        if(mode == Mode.Plane)
        {
            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.material.mainTexture = movies[num];
        }
        else
        {
            RawImage rawImage = GetComponent<RawImage>();
            rawImage.texture = movies[num];
        }
        movies[num].loop = true;

    }
	
	// Update is called once per frame
	void Update ()
    {
        if(Input.GetKeyDown("s"))
        {
            if (movies[num].isPlaying)
            {
                movies[num].Pause();
                Debug.Log("pause");
            }
            else
            {
                movies[num].Play();
                Debug.Log("start");
            }
        }
        else if(Input.GetKeyDown("q"))
        {
            movies[num].Stop();
            Debug.Log("stop");
        }
        else if(Input.GetKeyDown("n"))
        {
            movies[num].Stop();
            // With three clips, index 2 advances to 3 and then wraps back to 0.
            num++;
            if(num >= movies.Length)
            {
                num = 0;
            }
            // The new clip is assigned but not started; S plays it.
            if (mode == Mode.Plane)
            {
                MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
                meshRenderer.material.mainTexture = movies[num];
            }
            else
            {
                RawImage rawImage = GetComponent<RawImage>();
                rawImage.texture = movies[num];
            }
            movies[num].loop = true;
            Debug.Log("change movie");
        }

    }
}
