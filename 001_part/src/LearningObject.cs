/*
 * Inspector data with no behaviour: scene paths, starting scene, bundle name and orientation flag.
 */
using UnityEngine;

public class LearningObject : MonoBehaviour 
{
    public string[] m_ScenePaths;
    public string m_StartingScene;
    public bool m_FinishOnOrientationChange;
    public string m_BundleName;
}
