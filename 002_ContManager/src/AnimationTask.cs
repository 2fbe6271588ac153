/*
 * Frame-stepped animations driven by one WinForms timer. An AnimationTask first uses up its start
 * delay, one tick at a time, then calls Animate once per tick until its frame counter reaches the
 * frame count. PointAnimationTask and IntAnimationTask move a value by a fixed integer step, pass
 * each new value to a delegate, and land exactly on the final value on the last frame.
 * AnimationEngine keeps the task list and ticks every 33 ms. After each pass it drops finished
 * tasks, and it stops the timer when the list is empty. Adding a task whose id is already listed
 * replaces the older task.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace ContManager
{
    public class AnimationTask
    {
        private int taskId    = 0;
        private int delay     = 0;
        private int frame     = 0;
        private int lastFrame = 0;

        public AnimationTask(int newTaskId, int animationStartDelay, int frameCount)
        {
            lastFrame = frameCount;
            delay     = animationStartDelay;
            taskId    = newTaskId;
        }

        virtual public void Animate()
        {
        }

        public bool IsFinished()
        {
            return (frame >= lastFrame);
        }

        /// <summary>
        /// Delay ticks are used up before any frame runs. Example: with delay 1 and frameCount 15,
        /// tick 1 only decrements the delay, ticks 2 to 16 animate, and IsFinished becomes true
        /// after tick 16.
        /// </summary>
        public void NextFrame()
        {
            if (delay > 0)
            {
                delay--;
            }
            else
            {
                Animate();
                frame++;
            }
        }

        public int TaskId
        {
            get
            {
                return taskId;
            }
        }
    }

    public class PointAnimationTask : AnimationTask
    {
        public delegate void SetPointDelegate(Point p);
        private SetPointDelegate    _funcDelegate;

        int xInc;
        int yInc;
        Point currentPosition;
        Point finalPosition;
        int framesLeft;

        public PointAnimationTask(int taskId, SetPointDelegate spd, Point startPoint, Point finalPoint, int framesCount, int delay)
            : base(taskId, delay, framesCount)
        {
            _funcDelegate = spd;
            xInc = (finalPoint.X - startPoint.X) / framesCount;
            yInc = (finalPoint.Y - startPoint.Y) / framesCount;
            currentPosition = startPoint;
            finalPosition = finalPoint;
            framesLeft = framesCount;
        }

        public override void Animate()
        {
            currentPosition.X += xInc;
            currentPosition.Y += yInc;
            // framesLeft starts at the same count as the base frame limit, so the final value is
            // set on the same tick that makes IsFinished return true.
            if (--framesLeft == 0) currentPosition = finalPosition; // последний кадр - точно в конечную точку
            _funcDelegate(currentPosition);
        }
    }

    public class IntAnimationTask : AnimationTask
    {
        public delegate void SetIntDelegate(int p);
        private SetIntDelegate _funcDelegate;

        int xInc;
        int curVal;
        int finalValue;
        int framesLeft;

        public IntAnimationTask(int taskId, SetIntDelegate spd, int startVal, int finalVal, int framesCount, int delay)
            : base(taskId, delay, framesCount)
        {
            _funcDelegate = spd;
            // Same truncating step as the point version. For example, 0 to 10 in 15 frames gives a
            // step of 0, so the value stays put until the last frame sets 10.
            xInc = (finalVal - startVal) / framesCount;
            curVal = startVal;
            finalValue = finalVal;
            framesLeft = framesCount;
        }

        public override void Animate()
        {
            curVal += xInc;
            if (--framesLeft == 0) curVal = finalValue; // последний кадр - точно конечное значение
            _funcDelegate(curVal);
        }
    }

    public class AnimationEngine
    {
        static AnimationEngine   engine;

        /// <summary>
        /// Creates the engine on first access. The constructor is also public, so this is not the
        /// only way to get an engine.
        /// </summary>
        public static AnimationEngine Instance
        {
            get
            {
                if (engine == null)
                    engine = new AnimationEngine();

                return engine;
            }
        }

        List<AnimationTask> tasks = new List<AnimationTask>(100);
        private System.Windows.Forms.Timer _animationTimer = new Timer();

        public AnimationEngine()
        {
            _animationTimer.Tick+=new EventHandler(_animationTimer_Tick);
            _animationTimer.Interval = 33;
        }

        public void AddTask(AnimationTask task)
        {
            // Replacing by id keeps two tasks with the same id from driving the same target. A new
            // task with id 1 discards a running one instead of running alongside it.
            if (IsTaskListed(task.TaskId))
                RemoveTask(task.TaskId);
            tasks.Add(task);
            if (_animationTimer.Enabled == false)
            _animationTimer.Start();
        }

        private void _animationTimer_Tick(object sender, EventArgs e)
        {
            // Every task is advanced before any is removed. Removing inside this foreach would
            // invalidate the enumerator.
            foreach (AnimationTask task in tasks)
            {
                task.NextFrame();
            }
            // i advances only when nothing was removed, so the element that shifts into slot i is
            // checked too.
            for (int i = 0; i < tasks.Count; )
            {
                if (tasks[i].IsFinished())
                    tasks.RemoveAt(i);
                else
                    i++;
            }
            // AddTask restarts the timer when it is stopped, so an idle engine costs no ticks.
            if (tasks.Count == 0)
                _animationTimer.Stop();
        }

        public void Start()
        {
            _animationTimer.Start();
        }

        public bool IsTaskListed(int taskId)
        {
            foreach (AnimationTask task in tasks)
            {
                if (task.TaskId == taskId)
                    return true;
            }
            return false;
        }

        public void RemoveTask(int taskId)
        {
            for(int i = 0; i < tasks.Count; i++)
            {
                if (tasks[i].TaskId == taskId)
                {
                    tasks.RemoveAt(i);
                    return;
                }
            }
        }
    }
}
