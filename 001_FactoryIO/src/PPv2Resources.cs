/*
 * Asset that holds shader references for post-processing, here a single blur shader.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

    public sealed class PPv2Resources : ScriptableObject
    {
        [Serializable]
        public sealed class Shaders
        {
            public Shader blur;
        }

        public Shaders shaders;
    }
