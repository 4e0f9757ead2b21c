/*
 * Builds an accordion index at Start from AppController.m_sSubjectsUsed: one item per subject,
 * then for each of its fronts a front item followed by a scroll list holding one entry per
 * chapter. Items are chained into one doubly linked sequence through previous and next in creation
 * order, and parent points to the owning subject or front. Each chapter entry gets a location
 * built from subject prefix, front and chapter id. Each scroll list is sized and clipped to the
 * height of at most ten entries.
 */
using UnityEngine;

public class SubjectIndex : MonoBehaviour
{
    public SolnonexAcordeonList subjectItemPrefab;
    public SolnonexAcordeonList frontItemPrefab;
    public SolnonexAcordeonList scrollPrefab;
    public SolnonexScrollable chapterItemPrefab;

    /// <summary>
    /// Caps how many chapter entries count toward a scroll list's height; entries beyond it are
    /// still created.
    /// </summary>
    public readonly int ItensToShowInsideContainer = 10;

    private AppController m_AppController;

    // Use this for initialization
    void Start()
    {
        m_AppController = AppController.instance;
        // Tail of the chain; it is null only before the first subject, which is why that item
        // alone is placed at the origin.
        SolnonexAcordeonList iter = null;

        foreach ( Subject subj in AppController.m_sSubjectsUsed )
        {
            SolnonexAcordeonList subjectItem = (SolnonexAcordeonList) Instantiate( subjectItemPrefab );
            subjectItem.transform.parent = transform;

            SolnonexIndexedLabel label = subjectItem.GetComponent<SolnonexIndexedLabel>();
            if ( label ) label.labelText = subj.Name;

            subjectItem.previous = iter;
            if ( subjectItem.previous ) subjectItem.previous.next = subjectItem;
            else subjectItem.transform.localPosition = Vector3.zero;

            iter = subjectItem;

            foreach ( int front in subj.GetFronts() )
            {
                SolnonexAcordeonList frontItem = (SolnonexAcordeonList) Instantiate( frontItemPrefab );
                frontItem.transform.parent = transform;
                label = frontItem.GetComponent<SolnonexIndexedLabel>();
                if ( label )
                {
                    label.labelText = "Frente " + front;
                    label.indexText = front.ToString();
                }

                frontItem.previous = iter;
                // No null check is needed here, because iter is at least the subject item by this
                // point.
                frontItem.previous.next = frontItem;
                frontItem.parent = subjectItem;
                iter = frontItem;

                SolnonexAcordeonList scrollList = (SolnonexAcordeonList) Instantiate( scrollPrefab );
                scrollList.transform.parent = transform;
                scrollList.previous = iter;
                scrollList.previous.next = scrollList;
                scrollList.parent = frontItem;
                iter = scrollList;
                
                float tempHeight = 0f;
                int count = 0;
                foreach ( Chapter chapter in subj.GetChapters( front ) )
                {
                    SolnonexScrollable newChapter = (SolnonexScrollable) Instantiate( chapterItemPrefab );
                    // Chapter entries go under the scroll list's first child, the same object
                    // shifted at the end of the loop.
                    newChapter.transform.parent = scrollList.transform.GetChild( 0 );
                    label = newChapter.GetComponent<SolnonexIndexedLabel>();
                    if ( label )
                    {
                        label.labelText = chapter.Theme;
                        label.indexText = chapter.Id.ToString();
                    }
                    // With prefix "bio", front 2 and chapter 5, this gives "/bio/2/5//cover".
                    string tempLoc = "/" + subj.Prefix + "/" + front + "/" + chapter.Id + @"//cover";
                    newChapter.GetComponent<TriggerBehaviour>().SetLocation( tempLoc);
                    // With 14 chapters each stepping 40 units, the height is 10 × 40 = 400, not
                    // 560.
                    if ( count < ItensToShowInsideContainer ) tempHeight += newChapter.mStepSize.y;
                    count++;
                }
                scrollList.size.y = tempHeight;
                MaskWindow mask = scrollList.GetComponent<MaskWindow>();
                Rect maskRange = mask.clipRange;
                maskRange.height = tempHeight;
                mask.clipRange = maskRange;
                // Moves the content up by half the computed height, for example 200 units for a
                // height of 400.
                scrollList.transform.GetChild( 0 ).Translate( 0f, tempHeight / 2, 0f );
            }
        }
    }
}
