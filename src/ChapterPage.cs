/*
 * Builds a vertical list of six chapter buttons inside a scroll view, dims those above the
 * account's highest unlocked chapter, and scrolls the content to the second-to-last unlocked
 * button. Start loads the button prefab before changePage needs it. It also registers the click
 * handler, which stores the chosen chapter in AccData and switches UIMain to the stage page.
 */
using UnityEngine;

/// <summary>
/// 章節頁類別。
/// </summary>
public class ChapterPage:MonoBehaviour
{
	public GameObject m_goContain;
	public GameObject m_goView;
	public GameObject m_goTouchMask;
	public GameObject m_goVisibleMask;
	private GameObject m_goChapterBtn;
	private GameMain m_gameMain;
	private UIMain m_uiMain;

	void Start()
	{
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		m_uiMain = m_gameMain.m_goUIMain.GetComponent<UIMain>();
		m_goChapterBtn = Resources.Load<GameObject>("Prefabs/UIChapter/ChapterBtn");
		this.changePage();
		m_goView.AddComponent<ScrollEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(this.doScrollTouchCallback);
	}

	void Update()
	{
	}

	/// <summary>
	/// 換頁。
	/// </summary>
	protected void changePage()
	{
		ChapterBtn chapterBtn = null;
		GameObject goChapterBtn = null, goLastChapterBtn = null, goNextChapterBtn = null;
		int i = 0;
		// Chapter ids run from 1 to 6, and each button sits 160 units below the one before, so
		// chapter 3 lands at y = -320.
		for (i = 1; i <= 6; i++) {
			goChapterBtn = (GameObject)Instantiate(m_goChapterBtn, new Vector3(0f, 0f, 0f), Quaternion.identity);
			goChapterBtn.GetComponent<SimpleBtn>().m_goOut.GetComponentInChildren<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIChapter/chapter_btn" + i);
			goChapterBtn.GetComponent<SimpleBtn>().m_goOver.GetComponentInChildren<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIChapter/chapter_btn" + i + "_o");
			goChapterBtn.transform.parent = m_goContain.transform;
			goChapterBtn.transform.localPosition = new Vector3(57f, -(i - 1) * 160f, 0);
			goChapterBtn.transform.localScale = new Vector3(1f, 1f, 1f);
			chapterBtn = goChapterBtn.GetComponent<ChapterBtn>();
			chapterBtn.m_iChapterId = i;

			if (this.isChapterOpen(chapterBtn.m_iChapterId) == false) {
				chapterBtn.m_bOpen = false;
				GeneralManager.getInstance().setColor(goChapterBtn, 0.2f, 0.2f, 0.2f, 1f);
			} else {
				chapterBtn.m_bOpen = true;
				// Tracks the last two unlocked buttons: with a maximum chapter of 3, the loop ends
				// with goNextChapterBtn on chapter 3 and goLastChapterBtn on chapter 2.
				goLastChapterBtn = goNextChapterBtn;
				goNextChapterBtn = goChapterBtn;
			}
		}
		ScrollView scrollView = m_goView.GetComponent<ScrollView>();
		// The size is refreshed only after every button is parented, so the scroll range includes
		// them all.
		scrollView.doUpdateSize();
		// With only one unlocked chapter goLastChapterBtn stays null and the content keeps its
		// position; otherwise the content's y becomes the negated y of that button in view space.
		if (goLastChapterBtn != null) {
			Vector3 vChaperBtn = m_goView.transform.InverseTransformPoint(goLastChapterBtn.transform.position);
			Vector3 vPos = m_goContain.transform.localPosition;
			vPos.y = -vChaperBtn.y;
			scrollView.setContainPos(vPos);
		}
	}

	protected bool isChapterOpen(int iChapterId)
	{
		// A chapter counts as open when its id is at or below m_iMaxChapterId.
		if (iChapterId <= AccData.getInstance().m_iMaxChapterId) {
			return true;
		}

		return false;
	}

	protected void doScrollTouchCallback(GameObject sender, TouchEvent evt)
	{
		ChapterBtn chapterBtn = evt.Target.GetComponent<ChapterBtn>();
		// Clicks on locked buttons, or on targets without ChapterBtn, are ignored; a valid pick
		// always starts at section 1.
		if ((chapterBtn != null) && chapterBtn.m_bOpen) {
			AccData.getInstance().m_iChapterId = chapterBtn.m_iChapterId;
			AccData.getInstance().m_iSectionId = 1;
			m_uiMain.changePage(UIMain.UIPage.Stage);
		}
	}
}
