/*
 * Creates a new scene at startup through the Scene component on the same object, unless that scene
 * is loading.
 */
using FactoryIO.Scripting;
using System.Collections;
using UnityEngine;

public class CreateFirstScene : MonoBehaviour
{
    void Start()
    {
        StartCoroutine("CreateNew");
    }

    private IEnumerator CreateNew()
    {
        var scene = GetComponent<Scene>();
        if (scene.IsLoading)
        {
            yield break;
        }

        yield return new WaitForEndOfFrame();

        // Checked again after the frame wait, so a load that began meanwhile is not replaced.
        if (!scene.IsLoading)
        {
            scene.New();
        }
    }
}
