/*
 * The game stand-in's input: a text file of frames that a user writes, one directive a line
 * ('#' starts a comment).
 *   fps N                          frames played a second (default 4)
 *   frame                          starts a frame; it begins as a copy of the frame before
 *   p1 X Y SIDE | p2 X Y SIDE      a player's position and side
 *   timers P1 P2                   the two players' frame-advantage timers (recovery frames)
 *   speed N                        the speed value the game hands its speed function
 *   hit P KIND X Y W H             a box of player P (1 or 2): lower left corner, width, height;
 *   hurt P KIND X Y W H            the first box line of a frame replaces the boxes it copied
 * Hit kinds: strike projectile grab unk1 proximity hazard. Hurt kinds: projinvulnerable
 * hitinvulnerable hurt grab unk3 unk4 unk5.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace GameStandIn
{
    public class Box
    {
        public int Player;
        public bool IsHitbox;
        public int Kind;
        public float X, Y, Width, Height;
    }

    public class Frame
    {
        public float[] X = new float[2];
        public float[] Y = new float[2];
        public int[] Side = new int[2];
        public int[] Timer = new int[2];
        public int Speed = 60;
        public List<Box> Boxes = new List<Box>();

        public Frame Copy()
        {
            var copy = (Frame)MemberwiseClone();
            copy.X = (float[])X.Clone();
            copy.Y = (float[])Y.Clone();
            copy.Side = (int[])Side.Clone();
            copy.Timer = (int[])Timer.Clone();
            copy.Boxes = new List<Box>(Boxes);
            return copy;
        }
    }

    public class Frames
    {
        private static readonly string[] HitKinds = { "strike", "projectile", "grab", "unk1", "proximity", "hazard" };
        private static readonly string[] HurtKinds = { "projinvulnerable", "hitinvulnerable", "hurt", "grab", "unk3", "unk4", "unk5" };

        public int Fps = 4;
        public List<Frame> List = new List<Frame>();

        public static Frames Parse(string text)
        {
            var frames = new Frames();
            Frame frame = null;
            var boxesReplaced = false;
            var lineNumber = 0;
            foreach (var rawLine in text.Split('\n'))
            {
                lineNumber++;
                var words = rawLine.Split('#')[0].Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
                try
                {
                    if (words[0] == "fps")
                    {
                        frames.Fps = (int)Number(1);
                        continue;
                    }
                    if (words[0] == "frame")
                    {
                        frame = frame?.Copy() ?? new Frame();
                        boxesReplaced = false;
                        frames.List.Add(frame);
                        continue;
                    }
                    if (frame == null)
                        throw new FormatException("a 'frame' line must come first");
                    switch (words[0])
                    {
                        case "p1":
                        case "p2":
                            var p = words[0] == "p1" ? 0 : 1;
                            frame.X[p] = Number(1);
                            frame.Y[p] = Number(2);
                            frame.Side[p] = (int)Number(3);
                            break;
                        case "timers":
                            frame.Timer[0] = (int)Number(1);
                            frame.Timer[1] = (int)Number(2);
                            break;
                        case "speed":
                            frame.Speed = (int)Number(1);
                            break;
                        case "hit":
                        case "hurt":
                            if (!boxesReplaced)
                                frame.Boxes = new List<Box>();
                            boxesReplaced = true;
                            var kinds = words[0] == "hit" ? HitKinds : HurtKinds;
                            var kind = Array.IndexOf(kinds, words[2]);
                            if (kind < 0)
                                throw new FormatException($"unknown {words[0]} kind '{words[2]}'");
                            frame.Boxes.Add(new Box { Player = (int)Number(1), IsHitbox = words[0] == "hit", Kind = kind, X = Number(3), Y = Number(4), Width = Number(5), Height = Number(6) });
                            break;
                        default:
                            throw new FormatException($"unknown directive '{words[0]}'");
                    }
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
                {
                    throw new FormatException($"line {lineNumber}: {e.Message}");
                }
            }
            if (frames.List.Count == 0)
                throw new FormatException("no frames");
            return frames;
        }

        public static Frames Load(string path) => Parse(File.ReadAllText(path));
    }
}
