/*
 * Runs one chapter's map in the book menu: a zoomable, scrollable background whose nodes are
 * joined by links, a cursor that travels between nodes along each link's curve, and a panel for
 * validating a level. When enabled, it decides for each link whether it is hidden, shown complete,
 * or queued for an animated reveal, based on which levels are unlocked or newly unlocked.
 * Initialize either shows a time-trial notice once or starts the reveal queue. Update then scrolls
 * to each queued link's midpoint, draws the line in, and finally scrolls back to the cursor.
 * Outside reveals, Update reads directional input, follows the current node's links by direction,
 * and either opens the validation panel or asks the parent map for a chapter transition.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

using MathHelper = Pankapu.Helper.Math;

namespace Pankapu
{
	public class BookMenuMapPageMapChapter : MonoBehaviour
	{
		public BookMenuMapLevelInfo LevelInfo;
		public GameObject TimeTrialUnlocked_Episode01;
        public GameObject TimeTrialUnlocked_Episode02;

		/// <summary>
		/// Scroll position in 0..1 on each axis, where 0.5 centres the view.
		/// </summary>
		[HideInInspector, SerializeField]
		private Vector2 m_scrollValue = new Vector2(.5f, .5f);
		[HideInInspector, SerializeField]
		private float m_zoom;

		/// <summary>
		/// Clamped to at least 1, so the view never shows more than the fitted texture. Every set
		/// recomputes the display.
		/// </summary>
		public float Zoom { get { return m_zoom; } set
		{
			m_zoom = Mathf.Max(1, value);
			updateDisplay();
		} }

		/// <summary>
		/// Each axis is clamped to 0..1, e.g. (1.3, -0.2) becomes (1, 0). Every set recomputes the
		/// display.
		/// </summary>
		public Vector2 ScrollValue{ get { return m_scrollValue; } set
		{
			m_scrollValue = new Vector2(
				Mathf.Max(0, Mathf.Min(1, value.x)),
				Mathf.Max(0, Mathf.Min(1, value.y))
			);

			updateDisplay();
		} }

		public BookMenuMapPageMap Map;
		public RawImage Background;
		public RectTransform CursorContainer;
		public BookMenuMapPageMapCursor Cursor;
		public BookMenuMapPageMapValidation Validation;

		public RectTransform Content;
		public List<BookMenuMapPageMapNode> Nodes = new List<BookMenuMapPageMapNode>();
		[SerializeField]
		private List<Link> m_links = new List<Link>();
		public List<Link> Links { get { return m_links; } }

		public RectTransform LinksContainer;
		public GameObject LinkNodePrefab;

		[Header("Sounds")]
		public StudioEventEmitter NavigationEmitter;
		public StudioEventEmitter SelectedEmitter;

		private bool m_isInitialized;

		/// <summary>
		/// Starts true so a stick already held when the map opens does not move the cursor. It
		/// clears once both axes are back within 0.5.
		/// </summary>
		private bool m_waitForRelease = true;

		/// <summary>
		/// Shared by the scroll and fade phases and reset to 0 at the start of each phase.
		/// </summary>
		private float m_revealTimer;

		private bool m_revealIsScrolling;
		/// <summary>
		/// The scroll animation runs from m_revealOriginalScroll to m_revealOriginalScroll +
		/// m_revealScrollModifier over m_revealScrollDuration seconds.
		/// </summary>
		private Vector2 m_revealOriginalScroll;
		private Vector2 m_revealScrollModifier;
		private float m_revealScrollDuration;

		/// <summary>
		/// True while the line of the first queued path is being drawn in.
		/// </summary>
		private bool m_revealIsFading;

		private BookMenuMapPageMapNode m_currentNode;
		public BookMenuMapPageMapNode CurrentNode { get { return m_currentNode; }
			set
			{
				// The setter rebuilds the direction lookup for the new node, updates the level
				// info panel, and then moves the cursor.
				BookMenuMapPageMapNode previousNode = m_currentNode;
				m_currentNode = value;

				m_currentNodeLinks.Clear();
				for(int i=0;i< Links.Count;++i)
				{
					Link link = Links[i];
					int nodeIndex = Array.IndexOf(link.Nodes, m_currentNode);

					if(nodeIndex != -1)
					{
						// Takes the opposite end of the link. If two links use the same direction
						// at this node, the later one in Links overwrites the earlier.
						BookMenuMapPageMapNode node = link.Nodes[nodeIndex == 1 ? 0 : 1];
						Link.EDirection direction = link.Directions[nodeIndex];
						m_currentNodeLinks[direction] = node;
					}
				}

				if (m_currentNode.LinkedToLevel)
				{
					LevelInfo.gameObject.SetActive(true);
					LevelInfo.SetLevel(m_currentNode.Chapter, m_currentNode.Level);
				}
				else
				{
					LevelInfo.gameObject.SetActive(false);
				}

                // With no previous node (the first placement, or after FromChapter clears it), the
                // cursor jumps directly. Otherwise it travels along the link between the two
                // nodes.
                if (!previousNode)
                {
					Cursor.SetLocalPosition(m_currentNode.transform.localPosition);
                    return;
                }

				Link connectedLink = null;
				Vector2 origin = Vector2.zero;
				Vector2 destination = Vector2.zero;
				for (int i=0;i<Links.Count;++i)
				{
					Link currLink = Links[i];
					if(currLink.Nodes[0] == previousNode || currLink.Nodes[1] == previousNode)
					{
						if(currLink.Nodes[0] == m_currentNode || currLink.Nodes[1] == m_currentNode)
						{
							connectedLink = currLink;
							// The curve is stored from Nodes[0] to Nodes[1]; when moving away from
							// Nodes[1], the endpoints swap so the cursor travels in the direction
							// of the move.
							if(currLink.Nodes[0] == previousNode)
							{
								origin = connectedLink.LinkRenderer.StartPoint;
								destination = connectedLink.LinkRenderer.EndPoint;
							}
							else
							{
								origin = connectedLink.LinkRenderer.EndPoint;
								destination = connectedLink.LinkRenderer.StartPoint;
							}
							break;
						}
					}
				}

				// Curve points are relative to the renderer, so they are offset by its local
				// position before 50 points are sampled on the three-point curve.
				Vector2 parentPosition = connectedLink.LinkRenderer.transform.localPosition;
				Vector2[] points = Helper.Math.GetBezierPointsV2(
					parentPosition + origin,
					parentPosition + connectedLink.LinkRenderer.ControlPoint,
					parentPosition + destination,
					50
				);
				Cursor.StartMoving(points);

			} }

		/// <summary>
		/// Maps each input direction to the neighbour reachable from the current node; filled by
		/// the CurrentNode setter.
		/// </summary>
		private Dictionary<Link.EDirection, BookMenuMapPageMapNode> m_currentNodeLinks =
			new Dictionary<Link.EDirection, BookMenuMapPageMapNode>();

		/// <summary>
		/// Filled in OnEnable and consumed front first by Update, one link at a time.
		/// </summary>
		private List<RevealPath> m_pathToReveal = new List<RevealPath>();

		/// <summary>
		/// chapter is the 1-based number of the chapter the player came from. The matching
		/// transition node becomes current with a direct jump, because m_currentNode is cleared
		/// first.
		/// </summary>
		public void FromChapter(int chapter)
		{
			for(int i=0;i<Nodes.Count;++i)
			{
				BookMenuMapPageMapNode node = Nodes[i];
				if(node.TransitionToChapter && node.Chapter == chapter)
				{
					m_currentNode = null;
					CurrentNode = node;
					break;
				}
			}

			// Then the cursor steps off the transition node along the first link that touches it.
			// Update would otherwise immediately request a chapter transition while the cursor
			// rests on that node.
			foreach(BookMenuMapPageMapChapter.Link link in Links)
			{
				if(link.Nodes[0] == CurrentNode)
				{
					CurrentNode = link.Nodes[1];
					break;
				}
				else if(link.Nodes[1] == CurrentNode)
				{
					CurrentNode = link.Nodes[0];
					break;
				}
			}
		}

		/// <summary>
		/// If no level node matches, it retries with the highest Level seen among level nodes; max
		/// stays -1 only when there are no level nodes, which stops the recursion.
		/// </summary>
		public void SetCurrentLevel(int index)
		{
			// The loop stops at the first match, so max only covers the nodes before it; the retry
			// only runs when nothing matched. For example, with level nodes 1 to 4 and index 9, it
			// retries with 4. If a node was already current, no retry happens.
			int max = -1;
			for(int i=0;i< Nodes.Count;++i)
			{
				BookMenuMapPageMapNode node = Nodes[i];

				if (node.LinkedToLevel)
					max = Mathf.Max(max, node.Level);
				if(node.LinkedToLevel && node.Level == index)
				{
					CurrentNode = node;
					break;
				}
			}

			if (!CurrentNode && max != -1)
				SetCurrentLevel(max);
		}

		private void OnEnable()
		{
			// Only links whose newly unlocked level is seen here are animated. Their
			// newly-unlocked flags are cleared after the loop, once every link has been examined.
			List<BookMenuMapPageMapNode> newlyUnlocked = new List<BookMenuMapPageMapNode>();
			for (int i=0;i<Links.Count;++i)
			{
				Link link = Links[i];
				bool alreadyUnlocked;
				BookMenuMapPageMapNode origin;
				BookMenuMapPageMapNode destination;
				bool canBeRevealed = HasConnectedLevelUnlocked(link, out alreadyUnlocked, out origin, out destination);

				if (canBeRevealed)
				{
					// Newly unlocked, not opened from a save, and not marked DoNotReveal: both
					// ends become reachable, waypoints keep the tint until drawn, and the line
					// starts empty for the reveal queue.
					if (alreadyUnlocked && !BookMenu.FromSave && !link.DoNotReveal)
					{
						newlyUnlocked.Add(origin);
						newlyUnlocked.Add(destination);
						for (int j = 0; j < link.Nodes.Length; ++j)
						{
							BookMenuMapPageMapNode node = link.Nodes[j];
							node.Reachable = true;
							if (!node.LinkedToLevel)
							{
								node.Renderer.color = new Color(.84f, .76f, .56f, 1);
							}
						}

						link.LinkRenderer.LineProgress = 0;
						m_pathToReveal.Add(new RevealPath(origin, destination, link.LinkRenderer));
					}
					else
					{
						// Shown complete right away. If it was newly unlocked, the flag is cleared
						// here because no reveal will consume it.
						if (alreadyUnlocked)
						{
							GameDataManager.Singleton.CurrentData.ClearNewlyUnlocked(origin.Chapter, origin.Level);
							GameDataManager.Singleton.CurrentData.ClearNewlyUnlocked(destination.Chapter, destination.Level);
						}
						link.LinkRenderer.LineProgress = 1;
						for (int j = 0; j < link.Nodes.Length; ++j)
						{
							BookMenuMapPageMapNode node = link.Nodes[j];
							node.Reachable = true;
							if (!node.LinkedToLevel)
							{
								node.Renderer.color = Color.white;
							}
						}
					}
				}
				else
				{
					// Not revealable: the line stays empty, and the ends are not made reachable by
					// this link. A node whose unlock condition level is still locked is fully
					// hidden, together with the link's minimum alpha.
					for (int j = 0; j < link.Nodes.Length; ++j)
					{
						BookMenuMapPageMapNode node = link.Nodes[j];
						bool hide = false;
						if (node.LevelUnlockedCondition)
						{
							hide = !GameDataManager.Singleton.CurrentData.HasUnlockedLevel(node.Chapter, node.LevelUnlockedConditionLevelIndex);
						}
						if (hide)
						{
							node.Renderer.color = new Color(.84f, .76f, .56f, 0);
							link.LinkRenderer.MinimumAlpha = 0;
						}
						else if (!node.LinkedToLevel)
						{
							node.Renderer.color = new Color(.84f, .76f, .56f, 1);
						}
					}
					link.LinkRenderer.LineProgress = 0;
				}
			}

			// Cleared only after all links are processed, because HasConnectedLevelUnlocked reads
			// IsNewlyUnlocked for later links; clearing earlier would stop a second link to the
			// same level from being revealed.
			for(int i=0;i< newlyUnlocked.Count; ++i)
			{
				BookMenuMapPageMapNode node = newlyUnlocked[i];
				GameDataManager.Singleton.CurrentData.ClearNewlyUnlocked(node.Chapter, node.Level);
			}
		}

		/// <summary>
		/// Returns true when at least two distinct unlocked level ids are found from the link's two
		/// ends. A level node checks its own id, a chapter transition node checks ids for indices 0
		/// to Levels.Length - 1 of that chapter, and a waypoint checks the levels reached by
		/// getConnectedLevels. For example, with level 1 unlocked and level 2 newly unlocked, the
		/// set holds two ids, so it returns true, newlyUnlocked is true, and origin is the level 2
		/// end. When several ends qualify, the last one found sets origin.
		/// </summary>
		private bool HasConnectedLevelUnlocked(Link link, out bool newlyUnlocked, out BookMenuMapPageMapNode origin, out BookMenuMapPageMapNode destination)
		{
			HashSet<int> unlockedLevels = new HashSet<int>();
			int newlyUnlockedCounter = 0;
			origin = null;
			destination = null;
			for (int i=0;i<link.Nodes.Length;++i)
			{
				BookMenuMapPageMapNode node = link.Nodes[i];
				List<int> levelsToCheck;
				if(node.LinkedToLevel)
				{
					levelsToCheck = new List<int>();
					levelsToCheck.Add(Helper.LevelHelper.GetLevelId(node.Chapter, node.Level));
				}
				else if(node.TransitionToChapter)
				{
					ChapterData chapterData = ChapterData.GetChapter(node.Chapter);
					levelsToCheck = new List<int>();
					for (int j=0;j<chapterData.Levels.Length;++j)
					{
						levelsToCheck.Add(Helper.LevelHelper.GetLevelId(node.Chapter, j));
					}
				}
				else
				{
					levelsToCheck = getConnectedLevels(node);
				}
				for(int j=0;j< levelsToCheck.Count;++j)
				{
					int levelId = levelsToCheck[j];
					int currentChapter, currentLevel;
					Helper.LevelHelper.GetChapterAndLevel(levelId, out currentChapter, out currentLevel);

					if (GameDataManager.Singleton.CurrentData.HasUnlockedLevel(currentChapter, currentLevel))
					{
						unlockedLevels.Add(levelId);

						if(GameDataManager.Singleton.CurrentData.IsNewlyUnlocked(currentChapter, currentLevel))
						{
							++newlyUnlockedCounter;
							origin = node;
							destination = link.Nodes[i == 0 ? 1 : 0];
						}
					}
				}
				
			}
			newlyUnlocked = newlyUnlockedCounter > 0;
			return unlockedLevels.Count > 1;
		}

		/// <summary>
		/// Walks across non-level nodes until it hits level nodes and collects their ids. Each
		/// non-level node is expanded only once, so waypoints that link back to each other are
		/// not walked again.
		/// </summary>
		private List<int> getConnectedLevels(BookMenuMapPageMapNode node)
		{
			List<int> result = new List<int>();
			List<BookMenuMapPageMapNode> nodesToCheck = new List<BookMenuMapPageMapNode>();
			HashSet<BookMenuMapPageMapNode> visited = new HashSet<BookMenuMapPageMapNode>();
			nodesToCheck.Add(node);
			while(nodesToCheck.Count > 0)
			{
				// Breadth-first: the front node is taken, and nodes already expanded are skipped.
				BookMenuMapPageMapNode currentNode = nodesToCheck[0];
				nodesToCheck.Remove(currentNode);
				if (!visited.Add(currentNode))
					continue;

				nodesToCheck.AddRange(getConnectedNodes(currentNode));
				// Level nodes are recorded and removed from the queue, so the walk stops at them
				// and never expands past a level. A level reached twice is recorded twice; the
				// caller's HashSet removes duplicates.
				for (int j = nodesToCheck.Count -1; j >= 0; --j)
				{
					BookMenuMapPageMapNode testingNode = nodesToCheck[j];
					if (testingNode.LinkedToLevel)
					{
						result.Add(Helper.LevelHelper.GetLevelId(testingNode.Chapter, testingNode.Level));
						nodesToCheck.Remove(testingNode);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the opposite end of every link that contains node, including duplicates when two
		/// links join the same pair.
		/// </summary>
		private List<BookMenuMapPageMapNode> getConnectedNodes(BookMenuMapPageMapNode node)
		{
			List<BookMenuMapPageMapNode> result = new List<BookMenuMapPageMapNode>();

			for (int j=0;j<Links.Count;++j)
			{
				Link link = Links[j];
				int linkIndex = Array.IndexOf(link.Nodes, node);
				if (linkIndex != -1)
				{
					BookMenuMapPageMapNode otherNode = link.Nodes[linkIndex == 0 ? 1 : 0];
					result.Add(otherNode);
				}
			}

			return result;
		}

		public void Initialize()
		{
			m_isInitialized = true;
			// At most one of three things happens: the episode 1 notice, the episode 2 notice, or
			// the start of the reveal. Each notice's flag is saved immediately so it shows once
			// per save. A pending reveal then waits until Update sees a key press.
			if(GameDataManager.Singleton.HasUnlockTimeTrial(1)
				&& !GameDataManager.Singleton.CurrentData.GetBoolVariable("Peppu_TimeTrialDisplayed"))
			{
				TimeTrialUnlocked_Episode01.gameObject.SetActive(true);
				GameDataManager.Singleton.CurrentData.SetBoolVariable("Peppu_TimeTrialDisplayed", true);
			}
			else if (GameDataManager.Singleton.HasUnlockTimeTrial(3)
				&& !GameDataManager.Singleton.CurrentData.GetBoolVariable("Episode02_TimeTrialDisplayed"))
			{
				TimeTrialUnlocked_Episode02.gameObject.SetActive(true);
				GameDataManager.Singleton.CurrentData.SetBoolVariable("Episode02_TimeTrialDisplayed", true);
			}
			else if(m_pathToReveal.Count > 0)
			{
				revealPath();
			}

		}

		public void Uninitialize()
		{
			// Only hides the validation panel; m_isInitialized is cleared by OnDisable.
			Validation.gameObject.SetActive(false);
		}

		private void OnDisable()
		{
			// Stops Update until Initialize runs again. OnEnable rebuilds the link state on the
			// next activation.
			m_isInitialized = false;
		}

		private void Update()
		{
			if (!m_isInitialized) return;

			// While a notice is shown, any key closes both notices and starts any pending reveal.
			// No other input is handled that frame.
			if(TimeTrialUnlocked_Episode01.activeSelf || TimeTrialUnlocked_Episode02.activeSelf)
			{
				if(Input.anyKeyDown)
				{
                    TimeTrialUnlocked_Episode01.gameObject.SetActive(false);
                    TimeTrialUnlocked_Episode02.gameObject.SetActive(false);
                    if (m_pathToReveal.Count > 0)
					{
						revealPath();
					}
				}
				return;
			}

			if(m_revealIsScrolling)
			{
				m_revealTimer += Time.deltaTime;

				// Eases from the original scroll toward the target. The fade begins only if paths
				// remain queued, so the final scroll back to the cursor hands control back to
				// input.
				float t = MathHelper.EaseInOutQuad(m_revealTimer, 0, 1, m_revealScrollDuration, true);
				ScrollValue = m_revealOriginalScroll + t * m_revealScrollModifier;
				if(m_revealTimer > m_revealScrollDuration)
				{
					m_revealIsScrolling = false;
					if (m_pathToReveal.Count > 0)
					{
						m_revealIsFading = true;
						m_revealTimer = 0;
					}
				}
			}
			else if(m_revealIsFading)
			{
				m_revealTimer += Time.deltaTime;
				RevealPath revealing = m_pathToReveal[0];
				// The line draws at 300 curve units per second, e.g. a curve of length 600 takes 2
				// seconds.
				float revealingDuration = revealing.Link.CurveLength / 300f;
				float t = MathHelper.Linear(m_revealTimer, 0, 1, revealingDuration, true);
				revealing.Link.LineProgress = t;
				if(m_revealTimer > revealingDuration)
				{
					m_revealTimer = 0;
					m_pathToReveal.RemoveAt(0);
					m_revealIsFading = false;
					// Waypoint nodes switch from the tint to white once their link is drawn; level
					// nodes keep their own colour.
					if(!revealing.Origin.LinkedToLevel)
					{
						revealing.Origin.Renderer.color = Color.white;
					}

					if(!revealing.Destination.LinkedToLevel)
					{
						revealing.Destination.Renderer.color = Color.white;
					}

					if (m_pathToReveal.Count > 0)
					{
						revealPath();
					}
					else
					{
						scrollToCursor();
					}
				}
			}
			else if(!Validation.gameObject.activeSelf && !Cursor.IsMoving)
			{
				if (CurrentNode && CurrentNode.TransitionToChapter)
				{
					// The map takes 0-based indices, hence Chapter - 1. Repeated calls while its
					// transition is active are ignored.
					Map.TransitionToChapter(CurrentNode.Chapter - 1);
				}
				else
				{
					float moveX = PlayerPreferences.InterfaceInput.Move.X;
					float moveY = PlayerPreferences.InterfaceInput.Move.Y;

					if(m_waitForRelease && Mathf.Abs(moveX) < .5f && Mathf.Abs(moveY) < .5f)
					{
						m_waitForRelease = false;
					}
					BookMenuMapPageMapNode tryToMoveNode = null;
					// Horizontal input is checked before vertical. Each direction tries the
					// straight link first, then the two diagonals on that side, e.g. left tries
					// Left, then BottomLeft, then TopLeft.
					if(moveX < -.5f)
					{
						if (!m_currentNodeLinks.TryGetValue(Link.EDirection.Left, out tryToMoveNode))
						{
							if (!m_currentNodeLinks.TryGetValue(Link.EDirection.BottomLeft, out tryToMoveNode))
							{
								m_currentNodeLinks.TryGetValue(Link.EDirection.TopLeft, out tryToMoveNode);
							}
						}
					}
					else if(moveX > .5f)
					{
						if(!m_currentNodeLinks.TryGetValue(Link.EDirection.Right, out tryToMoveNode))
						{
							if (!m_currentNodeLinks.TryGetValue(Link.EDirection.BottomRight, out tryToMoveNode))
							{
								m_currentNodeLinks.TryGetValue(Link.EDirection.TopRight, out tryToMoveNode);
							}
						}
					}
					else if(moveY > .5f)
					{
						if (!m_currentNodeLinks.TryGetValue(Link.EDirection.Top, out tryToMoveNode))
						{
							if (!m_currentNodeLinks.TryGetValue(Link.EDirection.TopLeft, out tryToMoveNode))
							{
								m_currentNodeLinks.TryGetValue(Link.EDirection.TopRight, out tryToMoveNode);
							}
						}
					}
					else if(moveY < -.5f)
					{
						if (!m_currentNodeLinks.TryGetValue(Link.EDirection.Bottom, out tryToMoveNode))
						{
							if (!m_currentNodeLinks.TryGetValue(Link.EDirection.BottomLeft, out tryToMoveNode))
							{
								m_currentNodeLinks.TryGetValue(Link.EDirection.BottomRight, out tryToMoveNode);
							}
						}
					}
					

					// A move needs a reachable target and a released stick. Each move re-arms
					// m_waitForRelease, so holding the stick does not skip through several nodes.
					if (tryToMoveNode && tryToMoveNode.Reachable && !m_waitForRelease)
					{
						NavigationEmitter.Play();
						m_waitForRelease = true;
						CurrentNode = tryToMoveNode;
					}
					else if (CurrentNode.LinkedToLevel && PlayerPreferences.InterfaceInput.Validate.WasPressed)
					{
						SelectedEmitter.Play();
						Validation.Chapter = CurrentNode.Chapter;
						Validation.Level = CurrentNode.Level;
						Validation.Part = CurrentNode.Part;
						Validation.gameObject.SetActive(true);
						m_waitForRelease = true;
					}
				}
			}
		}

		/// <summary>
		/// True when some link contains both nodes. If level1 equals level2, any link containing
		/// that node matches.
		/// </summary>
		public bool HasLink(BookMenuMapPageMapNode level1, BookMenuMapPageMapNode level2)
		{
			for (int i=0;i<Links.Count;++i)
			{
				Link link = Links[i];
				if (Array.IndexOf(link.Nodes, level1) != -1
					&& Array.IndexOf(link.Nodes, level2) != -1)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Same test as HasLink, but returns the first matching link, or null when List.Find finds
		/// none.
		/// </summary>
		public Link GetLink(BookMenuMapPageMapNode level1, BookMenuMapPageMapNode level2)
		{
			return Links.Find((Link x) => Array.IndexOf(x.Nodes, level1) != -1
				&& Array.IndexOf(x.Nodes, level2) != -1);
		}

		/// <summary>
		/// The uvRect crops the texture to fit the container's aspect ratio and then shrinks it by
		/// Zoom; Content is scaled and offset to match. E.g. a 2:1 container, a 1:1 texture and
		/// zoom 1 give heightScale 1 / 2 / 1 = 0.5, so half of the texture height shows.
		/// </summary>
		private void updateDisplay()
		{
			Rect rect = Background.rectTransform.rect;
			float textureRatio = ((float)Background.texture.width) / Background.texture.height;
			float containerRatio = rect.width / rect.height;
			float widthScale = 1 / Zoom;
			float heightScale = 1 / Zoom;

			if (containerRatio > textureRatio)
				heightScale = (textureRatio / containerRatio) / Zoom;
			else if (containerRatio < textureRatio)
				widthScale = (containerRatio / textureRatio) / Zoom;

			// The crop's origin moves within 0..(1 - scale) with the scroll, so a scroll of 0.5
			// centres it.
			Background.uvRect = new Rect(
				(1 - widthScale) * ScrollValue.x,
				(1 - heightScale) * ScrollValue.y,
				widthScale,
				heightScale
			);

			Content.localScale = new Vector3(Zoom, Zoom, Zoom);

			// How far the zoomed content extends past the container. For example, a width of 800
			// with uv width 0.5 gives 1600 - 800 = 800, so scroll 0 offsets Content by +400 and
			// scroll 1 by -400.
			float xPositionBound = rect.width / Background.uvRect.width - rect.width;
			float yPositionBound = rect.height / Background.uvRect.height - rect.height;
			Content.anchoredPosition = new Vector2((0.5f - ScrollValue.x) * xPositionBound, (0.5f - ScrollValue.y) * yPositionBound);
			// The cursor layer mirrors Content so the cursor stays on top of its node.
			CursorContainer.localScale = Content.localScale;
			CursorContainer.anchoredPosition = Content.anchoredPosition;
		}

		/// <summary>
		/// One queued link reveal: its two end nodes and the renderer whose line is drawn in.
		/// </summary>
		public class RevealPath
		{
			public BookMenuMapPageMapNode Origin;
			public BookMenuMapPageMapNode Destination;
			public BookMenuMapPageMapLevelLink Link;

			public RevealPath(BookMenuMapPageMapNode origin, BookMenuMapPageMapNode destination, BookMenuMapPageMapLevelLink link)
			{
				Origin = origin;
				Destination = destination;
				Link = link;
			}
		}

		private void revealPath()
		{
			RevealPath revealPath = m_pathToReveal[0];
			RectTransform origin = revealPath.Origin.GetComponent<RectTransform>();
			RectTransform destination = revealPath.Destination.GetComponent<RectTransform>();
			// Subtracting the negated half offset adds it, giving the midpoint, e.g. origin (100,
			// 0) and destination (300, 200) give (200, 100).
			Vector2 fullPosition = origin.anchoredPosition - -((destination.anchoredPosition - origin.anchoredPosition) / 2);
			scrollTo(fullPosition);
		}

		private void scrollToCursor()
		{
			RectTransform rect = Cursor.GetComponent<RectTransform>();
			Vector2 position = rect.anchoredPosition;
			scrollTo(position);
		}

		private void scrollTo(Vector2 position)
		{
			Rect rect = Background.rectTransform.rect;
			Rect uvRect = Background.uvRect;
			float xPositionBound = rect.width / uvRect.width - rect.width;
			float yPositionBound = rect.height / uvRect.height - rect.height;


			m_revealTimer = 0;
			m_revealOriginalScroll = ScrollValue;
			// Solves updateDisplay's offset (0.5 - s) * bound = -position * Zoom for s, giving s =
			// 0.5 + position * Zoom / bound, and clamps the result to 0..1. An axis with no room
			// to scroll (bound 0) keeps its current scroll.
			Vector2 finalScroll = new Vector2(
				xPositionBound > 0 ? 0.5f + position.x * Zoom / xPositionBound : m_revealOriginalScroll.x,
				yPositionBound > 0 ? 0.5f + position.y * Zoom / yPositionBound : m_revealOriginalScroll.y
			);
			finalScroll = new Vector2(
				Mathf.Min(1, Mathf.Max(0, finalScroll.x)),
				Mathf.Min(1, Mathf.Max(0, finalScroll.y))
			);

			m_revealScrollModifier = finalScroll - m_revealOriginalScroll;
			// When no scrolling is needed, the fade starts at once if paths are queued. With an
			// empty queue, as after scrollToCursor, nothing starts.
			if (m_revealScrollModifier.magnitude > 0)
			{
				m_revealIsScrolling = true;
				m_revealScrollDuration = .5f;
			}
			else
			{
				m_revealIsFading = m_pathToReveal.Count > 0;
			}
		}

		/// <summary>
		/// Serialized with the chapter. Nodes and Directions are parallel two-element arrays:
		/// Directions[i] is the input at Nodes[i] that leads along the link to the other end.
		/// </summary>
		[Serializable]
		public class Link
		{
			[SerializeField]
			private BookMenuMapPageMapNode[] m_nodes;
			[SerializeField]
			private EDirection[] m_directions;

			public BookMenuMapPageMapLevelLink LinkRenderer;
			/// <summary>
			/// When set, a newly unlocked link is shown complete at once instead of being queued
			/// for reveal.
			/// </summary>
			public bool DoNotReveal;

			public Link(BookMenuMapPageMapNode node1, BookMenuMapPageMapNode node2, EDirection direction1, EDirection direction2)
			{
				Nodes = new BookMenuMapPageMapNode[] { node1, node2 };
				Directions = new EDirection[] { direction1, direction2 };
			}

			public BookMenuMapPageMapNode[] Nodes { get { return m_nodes; } private set { m_nodes = value; } }
			public EDirection[] Directions { get { return m_directions; } private set { m_directions = value; } }

			public enum EDirection { Top, Bottom, Left, Right, TopLeft, TopRight, BottomLeft, BottomRight }
		}
	}
}
