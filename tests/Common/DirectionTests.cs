/*
 * Checks the sixteen-direction compass in Assemblies.Common: the unit vectors DirectionsVectors
 * holds, how SnapDirection and GetDirectionFromVector choose a direction for any vector, how Next
 * and Previous step through the enum with and without wrapping, and the rotation and flip each
 * direction reports. Every fact shares one DirectionsVectors instance and the two helpers below.
 */
using System;
using System.Linq;
using Assemblies.Common.Enums;
using Assemblies.Common;
using UnityEngine;
using Xunit;

namespace Tests.Common
{
    public class DirectionTests
    {
        private static readonly DirectionsVectors Vectors = new DirectionsVectors();

        /// <summary>
        /// Uses Vector2's == operator, which in Unity allows a tiny difference, so vectors built
        /// from Sin and Cos can match exact ones; the message shows both on failure.
        /// </summary>
        private static void Near(Vector2 expected, Vector2 actual) => Assert.True(expected == actual, $"{expected} != {actual}");

        /// <summary>
        /// Sine gives x and cosine gives y, so 0 degrees is up and angles grow clockwise: 90 gives
        /// (1, 0), which is right.
        /// </summary>
        private static Vector2 AtDegrees(float degrees) =>
            new Vector2(Mathf.Sin(degrees * Mathf.Deg2Rad), Mathf.Cos(degrees * Mathf.Deg2Rad));

        [Fact]
        public void SixteenUnitVectorsRunClockwiseFromUp()
        {
            Assert.Equal(16, Vectors.Directions.Count);
            Assert.DoesNotContain(Direction.None, Vectors.Directions.Keys);
            Near(Vector2.up, Vectors.GetVectorFromDirection(Direction.Up));
            Near(Vector2.right, Vectors.GetVectorFromDirection(Direction.Right));
            Near(Vector2.down, Vectors.GetVectorFromDirection(Direction.Down));
            Near(Vector2.left, Vectors.GetVectorFromDirection(Direction.Left));
            Near(AtDegrees(22.5f), Vectors.GetVectorFromDirection(Direction.RightUpUp));
            Assert.All(Vectors.GetVectors(), v => Assert.Equal(1f, v.magnitude, 4));
        }

        [Fact]
        public void ZeroVectorIsAtAngleZeroToEveryDirectionSoUpWins()
        {
            Near(Vector2.up, Vectors.SnapDirection(Vector2.zero));
            // A zero vector has no direction, yet both lookups must still answer Up rather than
            // None or an error.
            Assert.Equal(Direction.Up, Vectors.GetDirectionFromVector(Vector2.zero));
        }

        [Fact]
        public void VectorBetweenTwoDirections()
        {
            // 11.25 degrees lies in both windows of Up and RightUpUp: the first in order wins.
            Near(Vector2.up, Vectors.SnapDirection(AtDegrees(11.25f)));
            // 15 degrees is past Up's 12.5 degree window, 7.5 from RightUpUp.
            Near(AtDegrees(22.5f), Vectors.SnapDirection(AtDegrees(15f)));
            // The floored angle still accepts Up at 15 (and up to 20) degrees.
            Assert.Equal(Direction.Up, Vectors.GetDirectionFromVector(AtDegrees(15f)));
            Assert.Equal(Direction.RightUpUp, Vectors.GetDirectionFromVector(AtDegrees(21f)));
            // A vector three units long still maps to Left, so length plays no part in the lookup.
            Assert.Equal(Direction.Left, Vectors.GetDirectionFromVector(new Vector2(-3f, 0f)));
        }

        [Fact]
        public void NextAndPreviousWrapAtBothEnds()
        {
            Assert.Equal(Direction.RightUpUp, Direction.Up.Next());
            // UpUpLeft is the last direction: without wrapping, Next runs off to None; with
            // wrapping, it returns to Up.
            Assert.Equal(Direction.None, Direction.UpUpLeft.Next());
            Assert.Equal(Direction.Up, Direction.UpUpLeft.Next(true));
            Assert.Equal(Direction.Up, Direction.None.Next(true));

            Assert.Equal(Direction.Up, Direction.RightUpUp.Previous());
            Assert.Equal(Direction.None, Direction.Up.Previous());
            Assert.Equal(Direction.UpUpLeft, Direction.Up.Previous(true));
            // None.Previous() gives UpUpLeft even without the wrap flag, while Up.Previous()
            // without it gives None.
            Assert.Equal(Direction.UpUpLeft, Direction.None.Previous());
        }

        [Fact]
        public void RotationAndFlipX()
        {
            // Each expected angle is 180 minus the clockwise angle from Up: Right at 90 gives 90,
            // Left at 270 gives -90, and UpUpLeft at 337.5 gives -157.5.
            Assert.Equal(180f, Direction.Up.Rotation());
            Assert.Equal(0f, Direction.Down.Rotation());
            Assert.Equal(90f, Direction.Right.Rotation());
            Assert.Equal(-90f, Direction.Left.Rotation());
            Assert.Equal(-157.5f, Direction.UpUpLeft.Rotation());
            Assert.Equal(0f, Direction.None.Rotation());

            // FlipX must hold for exactly the seven directions strictly on the left, and for
            // neither Up nor Down; Enum.GetValues yields ascending values, so the list also fixes
            // their enum order.
            var flipped = Enum.GetValues(typeof(Direction)).Cast<Direction>().Where(d => d.FlipX()).ToList();
            Assert.Equal(new[] { Direction.LeftDownDown, Direction.LeftDown, Direction.LeftLeftDown, Direction.Left,
                Direction.UpLeftLeft, Direction.UpLeft, Direction.UpUpLeft }, flipped);
        }
    }
}
