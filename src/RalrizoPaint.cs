/*
 * A raster drawing window that paints onto an off-screen bitmap and draws that bitmap in its Paint
 * handler. Mouse down, move and up drive the selected tool. Freehand and eraser draw directly onto
 * the bitmap while the mouse moves, shapes are previewed with a dashed pen and committed on mouse
 * up, and fill runs on mouse down. Before each change, a copy of the bitmap goes on the undo stack
 * and the redo stack is emptied. Undo and Redo swap the current bitmap with the top of the other
 * stack.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

public class RalrizoPaint : BaseForm // Наследуем BaseForm
{
    private Bitmap canvas;
    private Point startPoint, endPoint;
    private bool isDrawing = false;
    private Pen pen = new Pen(Color.Black, 3);
    /// <summary>
    /// Holds the tool name set by the toolbar; the handlers compare against these exact strings, so
    /// a new tool must use the same name everywhere.
    /// </summary>
    private string tool = "Freehand";
    /// <summary>
    /// Used only by Fill; the color dialog sets this while Fill is the tool and sets the pen color
    /// otherwise.
    /// </summary>
    private Color fillColor = Color.Black;
    private int eraserSize = 10;
    private Stack<Bitmap> undoStack = new Stack<Bitmap>();
    private Stack<Bitmap> redoStack = new Stack<Bitmap>();

    public RalrizoPaint()
    {
        Text = "BeldaRex Paint";
        Width = 900;
        Height = 600;
        DoubleBuffered = true;

        // Sized once from the window's initial outer size; later resizes do not change the bitmap.
        canvas = new Bitmap(Width, Height);
        using (Graphics g = Graphics.FromImage(canvas)) g.Clear(Color.White);

        MenuStrip menu = new MenuStrip();
        ToolStripMenuItem fileMenu = new ToolStripMenuItem("File");
        fileMenu.DropDownItems.Add("Save", null, SaveImage);
        fileMenu.DropDownItems.Add("Exit", null, (s, e) => Close());
        menu.Items.Add(fileMenu);

        ToolStripMenuItem editMenu = new ToolStripMenuItem("Edit");
        editMenu.DropDownItems.Add("Undo", null, Undo);
        editMenu.DropDownItems.Add("Redo", null, Redo);
        menu.Items.Add(editMenu);

        Controls.Add(menu);
        MainMenuStrip = menu;

        ToolStrip toolBar = new ToolStrip();
        toolBar.Items.Add(CreateToolButton("🖊\uFE0F Freehand", "Freehand"));
        toolBar.Items.Add(CreateToolButton("📏 Line", "Line"));
        toolBar.Items.Add(CreateToolButton("⬜ Rectangle", "Rectangle"));
        toolBar.Items.Add(CreateToolButton("⭕ Ellipse", "Ellipse"));
        toolBar.Items.Add(CreateToolButton("🪣 Fill", "Fill"));
        toolBar.Items.Add(CreateToolButton("🧽 Eraser", "Eraser"));
        toolBar.Items.Add(new ToolStripButton("🎨 Color", null, ChooseColor));
        Controls.Add(toolBar);

        ToolStripLabel eraserSizeLabel = new ToolStripLabel("Eraser Size");
        toolBar.Items.Add(eraserSizeLabel);

        ToolStripComboBox eraserSizeComboBox = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        eraserSizeComboBox.Items.AddRange(new object[] { 5, 10, 20, 40 });
        eraserSizeComboBox.SelectedItem = eraserSize;
        // The items are boxed ints, so the cast back to int matches them.
        eraserSizeComboBox.SelectedIndexChanged += (s, e) => eraserSize = (int)eraserSizeComboBox.SelectedItem;
        toolBar.Items.Add(eraserSizeComboBox);

        MouseDown += StartDrawing;
        MouseMove += Draw;
        MouseUp += StopDrawing;
        Paint += RefreshCanvas;
    }

    private ToolStripButton CreateToolButton(string text, string toolName)
    {
        ToolStripButton btn = new ToolStripButton(text);
        // The lambda captures toolName, so each button sets its own tool.
        btn.Click += (s, e) => tool = toolName;
        return btn;
    }

    private void StartDrawing(object sender, MouseEventArgs e)
    {
        isDrawing = true;
        startPoint = e.Location;
        // Freehand and eraser take a snapshot at the start of a stroke, so a whole stroke undoes
        // in one step; shapes take theirs on mouse up and fill takes one inside FloodFill.
        if (tool == "Freehand" || tool == "Eraser") SaveToUndoStack();
        // Starting endPoint at the press point makes the first segment begin where the stroke
        // starts.
        if (tool == "Freehand") endPoint = startPoint;
        else if (tool == "Fill") FloodFill(e.Location);
    }

    private void FloodFill(Point point)
    {
        // Points outside the bitmap, which are possible once the window grows past its size, are
        // ignored.
        if (!new Rectangle(Point.Empty, canvas.Size).Contains(point)) return;
        int target = canvas.GetPixel(point.X, point.Y).ToArgb();
        // Filling with the region's own color would never end, because filled pixels would still
        // match target and keep pushing neighbours. This check also skips the undo snapshot for a
        // no-op.
        if (target == fillColor.ToArgb()) return;
        SaveToUndoStack();

        // An explicit stack replaces recursion, so large regions cannot overflow the call stack.
        // Each popped pixel that still matches target is recolored and its four neighbours are
        // pushed; recolored pixels stop matching, which empties the stack.
        Stack<Point> points = new Stack<Point>();
        points.Push(point);
        while (points.Count > 0)
        {
            Point p = points.Pop();
            // Bounds are checked first because GetPixel throws for coordinates outside the bitmap.
            if (p.X < 0 || p.Y < 0 || p.X >= canvas.Width || p.Y >= canvas.Height || canvas.GetPixel(p.X, p.Y).ToArgb() != target) continue;
            canvas.SetPixel(p.X, p.Y, fillColor);
            points.Push(new Point(p.X + 1, p.Y));
            points.Push(new Point(p.X - 1, p.Y));
            points.Push(new Point(p.X, p.Y + 1));
            points.Push(new Point(p.X, p.Y - 1));
        }
        Invalidate();
    }

    private void Draw(object sender, MouseEventArgs e)
    {
        if (isDrawing)
        {
            if (tool == "Freehand")
            {
                using (Graphics g = Graphics.FromImage(canvas))
                {
                    // Joins the previous mouse point to the current one, so fast moves still leave
                    // a continuous line.
                    g.DrawLine(pen, endPoint, e.Location);
                }
                endPoint = e.Location;
            }
            else if (tool == "Eraser")
            {
                using (Graphics g = Graphics.FromImage(canvas))
                {
                    // Centers a white circle of eraserSize on the pointer; size 10 at (50, 50)
                    // fills a 10 by 10 box starting at (45, 45).
                    g.FillEllipse(Brushes.White, e.X - (eraserSize / 2), e.Y - (eraserSize / 2), eraserSize, eraserSize);
                }
            }
            else
            {
                // Shapes only track the end point here; RefreshCanvas draws the dashed preview.
                endPoint = e.Location;
            }
            Invalidate();
        }
    }

    private void StopDrawing(object sender, MouseEventArgs e)
    {
        isDrawing = false;
        // Only shape tools commit here, and the snapshot is taken before drawing so Undo removes
        // the shape.
        if (tool != "Freehand" && tool != "Fill" && tool != "Eraser")
        {
            SaveToUndoStack();
            using (Graphics g = Graphics.FromImage(canvas))
            {
                if (tool == "Line") g.DrawLine(pen, startPoint, endPoint);
                else if (tool == "Rectangle") g.DrawRectangle(pen, GetRectangle(startPoint, endPoint));
                else if (tool == "Ellipse") g.DrawEllipse(pen, GetRectangle(startPoint, endPoint));
            }
            Invalidate();
        }
    }

    private void RefreshCanvas(object sender, PaintEventArgs e)
    {
        e.Graphics.DrawImage(canvas, 0, 0);

        // The preview is drawn over the bitmap on screen only, so it does not enter the bitmap
        // until mouse up.
        if (isDrawing && tool != "Freehand" && tool != "Fill" && tool != "Eraser")
        {
            using (Pen previewPen = new Pen(pen.Color, pen.Width) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
            {
                if (tool == "Line") e.Graphics.DrawLine(previewPen, startPoint, endPoint);
                else if (tool == "Rectangle") e.Graphics.DrawRectangle(previewPen, GetRectangle(startPoint, endPoint));
                else if (tool == "Ellipse") e.Graphics.DrawEllipse(previewPen, GetRectangle(startPoint, endPoint));
            }
        }
    }

    private void ChooseColor(object sender, EventArgs e)
    {
        ColorDialog cd = new ColorDialog();
        if (cd.ShowDialog() == DialogResult.OK)
        {
            if (tool == "Fill")
            {
                fillColor = cd.Color;
            }
            else
            {
                pen.Color = cd.Color;
            }
        }
    }

    private void SaveImage(object sender, EventArgs e)
    {
        SaveFileDialog sfd = new SaveFileDialog { Filter = "PNG Image|*.png" };
        if (sfd.ShowDialog() == DialogResult.OK)
        {
            canvas.Save(sfd.FileName, ImageFormat.Png);
        }
    }

    private void SaveToUndoStack()
    {
        undoStack.Push((Bitmap)canvas.Clone());
        // A new change makes the redo history unreachable, so those bitmaps are disposed before
        // the stack is cleared.
        foreach (Bitmap bitmap in redoStack) bitmap.Dispose();
        redoStack.Clear();
    }

    private void Undo(object sender, EventArgs e)
    {
        if (undoStack.Count > 0)
        {
            // The current bitmap moves onto redo without being copied, and the popped snapshot
            // becomes the canvas. Redo mirrors this, so no bitmap is copied or lost in either
            // direction.
            redoStack.Push(canvas);
            canvas = undoStack.Pop();
            Invalidate();
        }
    }

    private void Redo(object sender, EventArgs e)
    {
        if (redoStack.Count > 0)
        {
            undoStack.Push(canvas);
            canvas = redoStack.Pop();
            Invalidate();
        }
    }

    private Rectangle GetRectangle(Point p1, Point p2)
    {
        // Turns two corners into a rectangle with non-negative size, so dragging up or left works;
        // (30, 40) and (10, 5) give X 10, Y 5, width 20 and height 35.
        return new Rectangle(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Abs(p1.X - p2.X), Math.Abs(p1.Y - p2.Y));
    }
}
