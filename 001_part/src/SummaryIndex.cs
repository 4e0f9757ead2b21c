/*
 * Shows a chapter's table of contents and a loading bar. Awake spawns the bar hidden, with its
 * animation frozen at time 0. While StartLoading(true) is in effect, Update drives the animation
 * time from the bundle cache's page load progress and blocks location opening until progress
 * reaches 1, then ends loading. CreateSummary walks the chapter's lessons from the default one
 * onward and adds a numbered title or subtitle entry for each depth-1 or depth-2 summary.
 * RecreateSummary destroys the existing entries first.
 */
using UnityEngine;
using System.Collections.Generic;

public class SummaryIndex : MonoBehaviour
{
    public SolnonexScrollable TitleItemPrefab;
    public SolnonexScrollable SubTitleItemPrefab;
    public GameObject ScrollContainer;
    public Collider BackGroundCollider;
    public GameObject LoaderBarPrefab;
    GameObject LoaderBar;
    Animation anim;

    void Awake()
    {
        LoaderBar = (GameObject)Instantiate(LoaderBarPrefab);
        LoaderBar.transform.parent = transform;
        anim = LoaderBar.GetComponent<Animation>();
        LoaderBar.SetActive(false);

        if (anim == null || anim.clip == null)
        {
            return;
        }
        // Speed 0 keeps the clip from advancing by itself, so only the time assigned in Update
        // moves it.
        anim[anim.clip.name].speed = 0;
        anim[anim.clip.name].time = 0;
    }

    // Use this for initialization
    void Start()
    {
        anim.Play();
    }

    bool loading;

    public void StartLoading ( bool flag)
    {
        LoaderBar.SetActive(flag);
        loading = flag;
        // The background collider is disabled for exactly as long as loading is on.
        BackGroundCollider.enabled = !flag;
        if ( flag ) anim.Play();
        else anim.Stop();
    }

    void Update()
    {
        if ( loading)
        {
            // Re-set every frame while loading and cleared once progress reaches 1.
            AppController.instance.BlockOpenLocation = true;
            float progress = BundleCacheManager.instance.PageLoadProgress();
            if (anim == null || anim.clip == null)
            {
                return;
            }
            // Progress is used directly as clip time, so 0.5 places the clip at 0.5 seconds.
            anim[anim.clip.name].time = progress;
            if ( progress >= 1)
            {
                AppController.instance.BlockOpenLocation = false;
                StartLoading(false);
            }

        }
    }

    public void CreateSummary ( Chapter chapter )
    {
        Lesson iterLesson = chapter.GetDefaultLesson();

        SolnonexIndexedLabel label;
        
        SolnonexScrollableContainer container = ScrollContainer.GetComponent<SolnonexScrollableContainer>();

        // l counts depth-1 titles and l2 the subtitles under the latest title; a new title resets
        // l2, so title, subtitle, subtitle, title gives 1., 1.1., 1.2., 2.
        int l = 0;
        int l2 = 0;

        while (iterLesson != null)
        {
            foreach (Summary s in iterLesson.SummaryList)
            {
                SolnonexScrollable summaryItem;
                string num = string.Empty;
                // Summaries with a depth other than 1 or 2 are skipped.
                if (s.depth == 1)
                {
                    summaryItem = (SolnonexScrollable)Instantiate(TitleItemPrefab);
                    l += 1;
                    l2 = 0;
                    num = l.ToString() + ".";
                }
                else if (s.depth == 2)
                {
                    summaryItem = (SolnonexScrollable)Instantiate(SubTitleItemPrefab);
                    l2 += 1;
                    num = l.ToString() + "." + l2.ToString() + ".";
                }
                else { continue; }

                summaryItem.name = "Summary_" + num;
                summaryItem.transform.parent = container.transform;
                summaryItem.transform.localPosition = Vector3.zero;

                label = summaryItem.GetComponent<SolnonexIndexedLabel>();
                if (label)
                {
                    label.labelText = s.title;
                    label.indexText = num;
                }

                summaryItem.GetComponent<TriggerBehaviour>().SetLocation(s.page.Location);
            }
            // Follows the lesson chain until GetNextLesson returns null; numbering continues
            // across lessons because l is never reset.
            iterLesson = iterLesson.GetNextLesson();
        }

        container.Restart();
    }

    public void RecreateSummary ( Chapter chapter )
    {
        SolnonexScrollableContainer container = ScrollContainer.GetComponent<SolnonexScrollableContainer>();
        // Includes inactive entries; they are copied into a list before being destroyed.
        List<SolnonexScrollable> list = new List<SolnonexScrollable>(container.GetComponentsInChildren<SolnonexScrollable>(true));
        for (int i = 0; i < list.Count; i++)
        {
            DestroyImmediate(list[i].gameObject);
        }
        container.Reset();
        container.Restart();

        CreateSummary(chapter);

        
    }

    
}
