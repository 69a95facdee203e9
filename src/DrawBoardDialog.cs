/*
 * Runs a small pixel-drawing dialog. On show it loads the saved PNG from the user data directory,
 * or creates a blank transparent texture, and displays it as the sprite of drawingPanel inside
 * displayPanel. Each frame, Update either pans the panel (right button or two-finger touch) or
 * turns a held left button over displayPanel into texture pixels for drawAt to stamp with a square
 * brush. Zoom doubles or halves the panel size while keeping the point at the display centre
 * fixed. finish writes the PNG if anything was drawn and deletes the file otherwise; the palette,
 * eraser and colour indicator buttons set selectedColor and show a yellow outline on the current
 * choice.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;

public class DrawBoardDialog : MyDialog
{
	/// <summary>
	/// Values are the side length in pixels of the square stamp drawAt paints; updateBrushSize maps
	/// brush button indexes 1–3 onto them.
	/// </summary>
	enum BrushSize
	{
		SIZE_1 = 1,
		SIZE_2 = 3,
		SIZE_3 = 5,
	};

	protected bool DEBUG_SHOW_AXIS = false;
	public GameObject drawingPanel;
	public GameObject colorPanel;
	public GameObject[] brushBtns;
	public GameObject btnErase;
	public GameObject btnSaveColor;
	public ColorIndicator colorIndicator;

	/// <summary>
	/// The colour drawAt writes; it is Color.clear while the eraser is selected, so erasing is
	/// drawing transparent pixels.
	/// </summary>
	protected Color selectedColor = MyColor.black;
	protected GameObject selectedColorBtn;
	protected int selectedBrushIndex = 1;
	protected int brushSize = (int)BrushSize.SIZE_1;
	/// <summary>
	/// Stays in 1, 2, 4, 8, because doZoomIn doubles only below 8 and doZoomOut halves only above
	/// 1.
	/// </summary>
	protected int zoomLevel = 1;
	/// <summary>
	/// Fraction of the drawing panel that sits at the display centre; retrieveCenterPercent records
	/// it before a zoom and updateDrawingPanelSize restores it after.
	/// </summary>
	protected Vector2 centerPercent = Vector2.zero;

	protected bool bMouseDown = false;

	protected bool bDragging = false;
	private Vector2 offset = Vector2.zero;

	/// <summary>
	/// Keyed by cell index; getGrid reads it and hide empties it.
	/// </summary>
	protected Dictionary<Vector2, GameObject> grids;

	/// <summary>
	/// Decides in finish whether the image file is saved or deleted.
	/// </summary>
	protected bool bDidDraw = false;
	/// <summary>
	/// Last pixel stamped during the current press, so holding still does not rebuild the texture
	/// every frame.
	/// </summary>
	protected int lastDrawX, lastDrawY;

	//==================================================
	//= Unity
	//==================================================
	protected override void Awake()
	{
		base.Awake();
		grids = new Dictionary<Vector2, GameObject>();

		Vector2 screenSize = Utils.getScreenSize();
		Vector2 drawingPanelSize = Utils.getBoundarySize(drawingPanel);

		// Routes indicator colour changes to this dialog; they only take effect while the
		// indicator is the selected button.
		colorIndicator.onSetColorCB = onIndicatorChangeColor;
	}

	protected override void Start()
	{
		base.Start();
		selectedBrushIndex = TempData.instance.selectedBrushIndex;
		updateSelectedBrushButton(selectedBrushIndex);

		// Selects the indicator after a 0.03 second delay, and only if no colour button has been
		// chosen yet.
		if (selectedColorBtn == null) {
			Utils.delayProcess(0.03f, () =>	{
				clearAllColorBlockOutlines();
				doSelectColor(colorIndicator.gameObject);
			});
		}
	}

	protected override void Update()
	{
		base.Update();
		if (Input.GetButtonDown("Fire1")) {
			bMouseDown = true;
			// int.MinValue matches no real pixel, so the first frame of each press always draws,
			// even on the pixel where the last stroke ended.
			lastDrawX = int.MinValue;
			lastDrawY = int.MinValue;
		} else if (Input.GetButtonUp("Fire1")) {
			bMouseDown = false;
		}

		if (Input.GetButtonDown("Fire2")) {
			OnDrag();
		} else if (Input.GetButtonUp("Fire2")) {
			OnDrop();
		}

		// A two-finger touch starts panning. Once all touches lift and the right button is up, panning ends.
		if (Input.touchCount == 2) {
			OnDrag();
		} else if (Input.touchCount == 0 && !Input.GetButton("Fire2")) {
			OnDrop();
		}

		// Panning takes priority: no pixels are stamped while dragging.
		if (bDragging) {
			OnDragging();
		} else if (bMouseDown) {
			Vector3 mousePos = Input.mousePosition;
			Rect displayRect = getRectArea(displayPanel);
			if (displayRect.Contains(mousePos)) {
				float scale = getScaleFactor();
				Vector3 drawingPanelPos = drawingPanel.transform.position;
				// Example: a 960-wide panel over the 96-wide image gives scale 10, so a cursor 25
				// px right of the panel's lower-left corner maps to x = 2. The same width-based
				// scale is used for y.
				int x = (int)(Mathf.Floor(mousePos.x - drawingPanelPos.x) / scale);
				int y = (int)(Mathf.Floor(mousePos.y - drawingPanelPos.y) / scale);

				if (x != lastDrawX || y != lastDrawY) {
					drawAt(x, y);
					lastDrawX = x;
					lastDrawY = y;
				}
			} else {
				// mouse coordinate is outof range!
			}
		}
		detectKeyCode();
	}

	//==============================================
	//  Touch callback functions
	//==============================================	
	public static Rect getRectArea(GameObject obj)
	{
		Vector3 pos = obj.transform.position;
		Vector2 size = Utils.getBoundarySize(obj);
		// The transform position becomes the rectangle's minimum corner, so the containment test
		// treats the object's position as its lower-left corner.
		return new Rect(pos, size);
	}

	private void OnDrag()
	{
		if (!bDragging) {
			Vector3 mousePos = Input.mousePosition;
			Rect displayRect = getRectArea(displayPanel);
			if (displayRect.Contains(mousePos)) {
				Vector3 drawingPanelPos = drawingPanel.transform.position;
				// Keeps the cursor-to-panel offset so the panel moves with the grab point instead
				// of jumping its corner to the cursor.
				offset = mousePos - drawingPanelPos;
				bDragging = true;
			}
		}
	}

	private void OnDrop()
	{
		if (bDragging) {
			bDragging = false;
		}
	}

	private void OnDragging()
	{
		if (bDragging) {
			Vector2 screenPos = Input.mousePosition;
			Vector2 targetPos = screenPos - offset;
			updateDrawingPanelPos(targetPos);
		}
	}
		
	//==============================================
	//  Private methods
	//==============================================
	protected virtual void checkDrwaingPanelPos()
	{
		Vector3 drawingPanelPos = drawingPanel.transform.position;
		updateDrawingPanelPos(drawingPanelPos);
	}

	protected virtual void updateDrawingPanelPos(float x, float y)
	{
		updateDrawingPanelPos(new Vector2(x, y));
	}

	protected virtual void updateDrawingPanelPos(Vector2 targetPos)
	{
		Vector3 displayPanelPos = displayPanel.transform.position;
		Vector2 displayPanelSize = Utils.getBoundarySize(displayPanel);
		Vector2 drawingPanelSize = Utils.getBoundarySize(drawingPanel);

		// The panel's corner may move left or down only by how much it exceeds the display, and
		// never right or up past the display origin, so the display stays covered. Example:
		// display at x=100, width 400, panel width 800 gives x in [-300, 100]; at zoom 1 both
		// bounds equal the display position.
		float minx = displayPanelPos.x - (drawingPanelSize.x - displayPanelSize.x);
		float miny = displayPanelPos.y - (drawingPanelSize.y - displayPanelSize.y);

		if (targetPos.x < minx) {
			targetPos.x = minx;
		} else if (targetPos.x > displayPanelPos.x) {
			targetPos.x = displayPanelPos.x;
		}

		if (targetPos.y < miny) {
			targetPos.y = miny;
		} else if (targetPos.y > displayPanelPos.y) {
			targetPos.y = displayPanelPos.y;
		}

		drawingPanel.transform.position = targetPos;
	}


	/// <summary>
	/// Display size times zoomLevel, so at zoom 1 the drawing panel exactly fills the display.
	/// </summary>
	protected Vector2 getDisplaySize()
	{
		Vector2 size = Utils.getBoundarySize(displayPanel);
		size.x *= zoomLevel;
		size.y *= zoomLevel;
		return size;
	}

	protected virtual void resetDrwaingPanelSize()
	{
		zoomLevel = 1;
		updateDrawingPanelSize(false);
	}

	protected virtual void resetDrwaingPanelPos()
	{
		drawingPanel.transform.localPosition = Vector2.zero;
	}

	protected virtual void updateDrawingPanelSize(bool bCheck=true)
	{
		Vector3 displayPanelPos = displayPanel.transform.position;
		Vector2 displayPanelSize = Utils.getBoundarySize(displayPanel);
		Vector2 size = getDisplaySize();
		Vector3 drawingPanelPos = drawingPanel.transform.position;

		drawingPanel.SetSize(size);

		// Centre of the display in screen space.
		float x = displayPanelPos.x + displayPanelSize.x / 2;
		float y = displayPanelPos.y + displayPanelSize.y / 2;

		float targetX = size.x * centerPercent.x;
		float targetY = size.y * centerPercent.y;

		// Offsets the panel so the point at centerPercent lands on the display centre, then
		// clamps. Example: display at 0, width 400, zoom 2 gives size 800; centerPercent 0.5 puts
		// x at 200 - 400 = -200.
		updateDrawingPanelPos(x - targetX, y - targetY);
	}


	/// <summary>
	/// Per-frame hook for subclasses to handle keys; the base handles none.
	/// </summary>
	protected virtual bool detectKeyCode()
	{
		return false;
	}

	//==============================================
	//  Public interface
	//==============================================
	public virtual bool show()
	{
		// Everything below runs only when the base dialog actually opened.
		if (base.show(MyDialog.AnimationMode.Slide, true)) {
			int childCnt = colorPanel.transform.childCount;
			for (int index=0; index<childCnt; index++) {
				Color color = GameData.instance.getSavedColor(index);
				// A saved colour with alpha 0 counts as unset, so that palette button keeps its
				// scene colour.
				if (color.a != 0) {
					updateColorButton(index, color);
				}
			}

			Texture2D texture = this.loadFile();
			if (texture != null) {
				// A loaded image counts as drawn, so pressing okay without changes keeps the file
				// rather than deleting it.
				bDidDraw = true;
			} else {
				texture = createNewTexture();
				bDidDraw = false;
			}

			Sprite sprite = Utils.loadTexture2Sprite(texture, 32);
			Utils.changeImage(drawingPanel, sprite);
			// Resetting the size sets zoom 1, where the clamp pins the panel to the display origin
			// whatever centerPercent holds.
			resetDrwaingPanelSize();
			resetDrwaingPanelPos();
			return true;
		}
		return false;
	}

	public override bool hide(MyDialog.AnimationMode mode=MyDialog.AnimationMode.Unknow, bool bPlaySoundEffect = true)
	{
		if (base.hide(mode, bPlaySoundEffect)) {
			grids.Clear();
			Utils.removeAllChildren(drawingPanel);
			return true;
		}
		return false;
	}

	//==============================================
	//  Methods for drawing
	//==============================================
	private Texture2D getTexture()
	{
		Image image = drawingPanel.GetComponent<Image>();
		// The sprite is the only store of the image: drawAt and clearDraw read its texture, edit
		// it and assign a new sprite.
		return Utils.readTextureFromSprite(image.sprite);
	}

	private Texture2D createNewTexture()
	{
		Vector2 imageSize = getOutputImageSize();
		Texture2D texture = new Texture2D((int)imageSize.x, (int)imageSize.y, TextureFormat.ARGB32, false);
		texture.filterMode = FilterMode.Point;
		Utils.fillTextureWithColor(texture, Color.clear);
		return texture;
	}

	private void drawAt(int x, int y)
	{
		Vector2 imageSize = getOutputImageSize();
		Texture2D texture = getTexture();

		// Example: brushSize 3 gives offsets -1..1, a 3x3 square centred on the pixel; brushSize 1
		// gives only offset 0. Pixels outside the output image are skipped.
		int minPos = brushSize > 1 ? -(brushSize/2) : 0;
		int maxPos = brushSize > 1 ? (brushSize/2 + 1) : 1;
		for (int i=minPos; i<maxPos; i++) {
			for (int j=minPos; j<maxPos; j++) {
				int finalX = x + i;
				int finalY = y + j;
				if (finalX >=0 && finalX < imageSize.x && finalY >=0 && finalY < imageSize.y) {
					texture.SetPixel(finalX, finalY, selectedColor);
					// Set only when at least one in-bounds pixel is written; erasing sets it too.
					bDidDraw = true;
				}
			}
		}
		// Apply pushes the SetPixel changes to the texture before it is wrapped in a new sprite.
		texture.Apply();
		Sprite sprite = Utils.loadTexture2Sprite(texture, 32);
		Utils.changeImage(drawingPanel, sprite);
	}

	private void clearDraw()
	{
		Texture2D texture = getTexture();
		for (int y=0; y<texture.height; y++) {
			for (int x=0; x<texture.width; x++) {
				texture.SetPixel(x, y, Color.clear);
			}
		}
		texture.Apply();
		Sprite sprite = Utils.loadTexture2Sprite(texture, 32);
		Utils.changeImage(drawingPanel, sprite);
	}

	private GameObject getGrid(int xIndex, int yIndex)
	{
		Vector2 pos = new Vector2(xIndex, yIndex);
		if (grids.ContainsKey(pos)) {
			return grids[pos];
		}
		return null;
	}

	//==============================================
	//  Public interface
	//==============================================
	protected virtual void finish()
	{
		// Nothing drawn since the last load or clear means the file is deleted, so an empty board
		// leaves no PNG behind.
		if (bDidDraw) {
			saveFile();
		} else {
			deleteFile();
		}
		this.hide(MyDialog.AnimationMode.Unknow);
	}
	
	public virtual void doOkay()
	{
		finish();
		// Only refreshes the scene's board when a GameScene exists.
		if (GameScene.instance != null) {
			GameScene.instance.updateDrawingBoard();
		}
	}

	public virtual void doClear()
	{
		// After clearing, the file is deleted on finish unless something is drawn again.
		bDidDraw = false;
		clearDraw();
	}

	/// <summary>
	/// Output resolution used by createNewTexture, loadFile, the bounds check in drawAt and
	/// getScaleFactor.
	/// </summary>
	public virtual Vector2 getOutputImageSize()
	{
		return new Vector2(96, 72);
	}

	public float getScaleFactor()
	{
		Vector2 displaySize = Utils.getBoundarySize(drawingPanel);
		Vector2 imageSize = getOutputImageSize();
		// Uses width only; Update applies this factor to both axes.
		return displaySize.x / imageSize.x;
	}

	public virtual string getFilePath()
	{
		return getStaticFilePath();
	}
	
	/// <summary>
	/// Static so other code can locate the drawing without a dialog instance.
	/// </summary>
	public static string getStaticFilePath()
	{
		return (GameData.getUserDataDirPath () + "/DrawingBoard.png");
	}
	
	protected void deleteFile()
	{
		string filePath = getFilePath();
		if (filePath != null) {
			Utils.deleteFile(filePath);
		}
	}

	protected void saveFile()
	{
		string dirPath = GameData.getUserDataDirPath();
		// Creates the user data directory first so the write has a folder to go into.
		DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
		if (dirInfo != null) {
			if (!dirInfo.Exists) {
				dirInfo.Create();
			}
		}
		Texture2D texture = getTexture();
		byte[] data = texture.EncodeToPNG();
		string filePath = getFilePath();
		if (filePath != null) {
			log("########## filePath: " + filePath);
			Utils.writeBinaryFile(filePath, data);
		} else {
			logWarning("filePath is null!");
		}
	}

	protected Texture2D loadFile()
	{
		string filePath = getFilePath();
		if (filePath != null) {
			FileInfo fileInfo = new FileInfo(filePath);
			if (fileInfo.Exists) {
				byte[] data = Utils.readBinaryFile(filePath);
				Vector2 imageSize = getOutputImageSize();
				Texture2D texture = new Texture2D((int)imageSize.x, (int)imageSize.y, TextureFormat.ARGB32, false);
				// LoadImage replaces the texture's size and pixels with those of the PNG, so the
				// size passed above is only a starting value.
				texture.LoadImage(data);
				texture.filterMode = FilterMode.Point;
				texture.Apply();
				return texture;
			} else {
				logWarning("file info doesn't exist!");
			}
		} else {
			logWarning("filePath is null!");
		}
		return null;
	}

	//==============================================
	//  Public interface for UI
	//==============================================
	public void doSaveColor()
	{
		if (colorIndicator != null) {
			Color color = colorIndicator.getColor();
			// Returns -1 when the indicator or eraser is selected; the lookup then fails, the
			// growl asks for a palette button, and no colour is saved.
			int index = getSelectedColorIndex();
			if (updateColorButton(index, color)) {
				selectedColor = color;
				GameData.instance.saveColor(index, color);
			}
		} else {
			logWarning("cannot get the color indicator!");
		}
	}

	public int getSelectedColorIndex()
	{
		int index = 0;
		// Index is the button's position among colorPanel's children.
		foreach (Transform t in colorPanel.transform) {
			if (selectedColorBtn == t.gameObject) {
				return index;
			}
			index++;
		}
		return -1;
	}

	public GameObject getColorButtonByIndex(int index)
	{
		if (index >= 0 && index < colorPanel.transform.childCount) {
			return colorPanel.transform.GetChild(index).gameObject;
		}
		logWarning("index beyond range! " + index);
		return null;
	}

	private bool updateColorButton(int index, Color color)
	{
		GameObject block = getColorButtonByIndex(index);
		if (block != null) {
			Utils.setColor(block, color);
			return true;
		}
		else {
			scene.growl("S_GROWL_CHOOSE_COLOR_BUTTON_FIRST");
		}
		return false;
	}

	private void onIndicatorChangeColor(Color color)
	{
		// Palette and eraser selections are not overwritten by indicator changes.
		if (selectedColorBtn == colorIndicator.gameObject) {
			selectedColor = color;
		}
	}

	/// <summary>
	/// Inverse of updateDrawingPanelSize. Example: display at 0, width 400, panel at -200 with size
	/// 800 gives (200 + 200) / 800 = 0.5.
	/// </summary>
	private void retrieveCenterPercent()
	{
		// get parameters
		Vector2 displayPanelPos = displayPanel.transform.position;
		Vector2 displayPanelSize = Utils.getBoundarySize(displayPanel);
		Vector2 drawingPanelPos = drawingPanel.transform.position;
		Vector2 drawingPanelSize = getDisplaySize();
		
		// calculate center of display panel
		float screenX = displayPanelPos.x + displayPanelSize.x / 2;
		float screenY = displayPanelPos.y + displayPanelSize.y / 2;

		// calculate center offset
		float x = screenX - drawingPanelPos.x;
		float y = screenY - drawingPanelPos.y;
		
		// calculate center percentage
		float cx = x / drawingPanelSize.x;
		float cy = y / drawingPanelSize.y;
		
		// retrieve centerPercent
		centerPercent = new Vector2(cx, cy);
	}

	public void doZoomIn()
	{
		// The centre is read at the current zoom, before zoomLevel changes, so the new size keeps
		// the same point centred.
		if (zoomLevel < 8) {
			// backup
			retrieveCenterPercent();

			zoomLevel *= 2;
			updateDrawingPanelSize();
		}

		SoundManager.play("beep");

		if (zoomLevel == 2) {
			string SuggestionID = "S_GROWL_DRAWING_HOW_TO_DRAG";
			int cnt = GameData.instance.getTipCount(SuggestionID);
			// The drag tip is shown on reaching zoom 2 only while its recorded count is below 3.
			if (cnt < 3) {
				scene.growl(SuggestionID);
				GameData.instance.increaseTipCount(SuggestionID, 99);
			}
		}
	}

	public void doZoomOut()
	{
		if (zoomLevel > 1) {
			// backup
			retrieveCenterPercent();

			zoomLevel /= 2;
			updateDrawingPanelSize();
		}

		SoundManager.play("beep");
	}

	public void doSelectColor()
	{
		GameObject btn = Utils.getSelectedGUI();

		doSelectColor(btn);
	}

	public void doSelectColor(GameObject btn)
	{
		if (btn != null) {
			// Palette buttons supply their Image colour.
			selectedColorBtn = btn;
			if (btn == colorIndicator.gameObject) {
				selectedColor = colorIndicator.getColor();
			}
			else if (btn == btnErase) {
				selectedColor = Color.clear;
			}
			else {
				selectedColor = btn.GetComponent<Image>().color;
			}
			clearAllColorBlockOutlines();
			showOutlineOnColorBlock(btn);
		}
	}

	public void doSelectBrushSize()
	{
		GameObject btn = Utils.getSelectedGUI();
		
		// Each brush button carries a child "Index" Text holding its 1-based number.
		Transform transform = btn.transform.Find("Index");
		string indexStr = transform.GetComponent<Text>().text;
		int index = int.Parse(indexStr);
		updateSelectedBrushButton(index);
	}

	private void updateSelectedBrushButton(int index)
	{
		int cnt = 0;
		foreach (GameObject btn in brushBtns) {
			// Counting from 1 shows the border on the button at position index in brushBtns.
			cnt++;
			Transform transform = btn.transform.Find("Border");
			transform.gameObject.SetActive(cnt == index);
		}
		selectedBrushIndex = index;
		// Stored in TempData so Start restores the same brush the next time the dialog opens.
		TempData.instance.selectedBrushIndex = index;
		updateBrushSize();
	}

	private void updateBrushSize()
	{
		// Any other index leaves brushSize unchanged.
		switch (selectedBrushIndex) {
		case 1: 
			// 1x1
			brushSize = (int)BrushSize.SIZE_1;
			break;
		case 2:
			// 3x3
			brushSize = (int)BrushSize.SIZE_2;
			break;
		case 3:
			// 5x5
			brushSize = (int)BrushSize.SIZE_3;
			break;
		}
	}


	protected void clearAllColorBlockOutlines()
	{
		hideIndicatorOutline();
		hideOutlineOnColorBlock(btnErase);
		foreach (Transform t in colorPanel.transform) {
			hideOutlineOnColorBlock(t.gameObject);
		}
	}

	protected void hideOutlineOnColorBlock(GameObject block)
	{
		Outline effect = block.GetComponent<Outline> ();
		if (effect) {
			// The outline is removed by destroying the component; showOutlineOnColorBlock adds a
			// new one on selection.
			Destroy(effect);
		}
	}

	protected void showOutlineOnColorBlock(GameObject block)
	{
		if (block == colorIndicator.gameObject) {
			showIndicatorOutline();
		}
		else {
			Outline outline = block.AddComponent<Outline>();
			outline.effectColor = MyColor.yellow;
			outline.effectDistance = new Vector2(3, -3);
		}
	}

	public void showIndicatorOutline()
	{
		// The indicator is highlighted by a sibling object named ColorIndicatorOutline instead of
		// an Outline component.
		GameObject outlineObj = colorIndicator.transform.parent.Find("ColorIndicatorOutline").gameObject;
		Utils.setColor(outlineObj, MyColor.yellow);
		outlineObj.SetActive(true);
	}

	public void hideIndicatorOutline()
	{
		GameObject outlineObj = colorIndicator.transform.parent.Find("ColorIndicatorOutline").gameObject;
		outlineObj.SetActive(false);
	}
}
