/*
 * Tests a scorer that combines criteria into one weighted average per item and writes that average
 * back into the item. A criterion reads a member by name unless GetCritValue supplies the value,
 * and it maps the value to a score between 0 and 1. HandleItem can limit a criterion to some
 * items. Numeric criteria scale between fixed or computed bounds, boolean criteria score true,
 * false and null, and item criteria look values up in a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolBox;
using Xunit;

namespace MTB.Tests.ToolBox
{
    public class ScorerTests
    {
        public class Candidate
        {
            public int Count;                       // read by name as a field
            public double Similarity { get; set; }  // read by name as a property
            public bool? Flag { get; set; }
            public string Kind { get; set; }
            public double Score { get; set; }       // written back
        }

        public class Image
        {
            public double? Size { get; set; }
            /// <summary>
            /// Image has no Score member, and the tests expect its result in ScoreValue.
            /// </summary>
            public double ScoreValue { get; set; }
        }

        [Fact]
        public void WeightedAverageOfNamedMembersIsWrittenIntoEachItem()
        {
            var items = new List<Candidate>
            {
                new Candidate { Count = 1, Similarity = 1.0 },
                new Candidate { Count = 3, Similarity = 0.0 },
                new Candidate { Count = 2, Similarity = 0.5 },
            };
            var scorer = new Scorer<Candidate>();
            scorer.AddCriterion(new NumericCriterion("Count", 3.0, true));
            scorer.AddCriterion(new NumericCriterion("Similarity", 1.0, true));
            // Count maps 1 to 0, 2 to 0.5 and 3 to 1. Item 0 scores (3*0 + 1*1)/4 = 0.25, item 1
            // scores (3*1 + 1*0)/4 = 0.75, and item 2 scores (3*0.5 + 1*0.5)/4 = 0.5.
            scorer.CalcScores(items);

            // Count spans 1..3, Similarity 0..1; weights 3:1.
            Assert.Equal(0.25, items[0].Score, 6);
            Assert.Equal(0.75, items[1].Score, 6);
            Assert.Equal(0.5, items[2].Score, 6);
        }

        [Theory]
        [InlineData(true, 1.0)]
        [InlineData(false, 0.0)]
        [InlineData(null, 0.5)]
        public void BooleanCriterionScoresTrueFalseAndNull(bool? flag, double expected)
        {
            var items = new[] { new Candidate { Flag = flag } };
            var scorer = new Scorer<Candidate>();
            // Candidate has no member named Matches, so GetCritValue supplies the value instead. A
            // null flag takes ScoreForNullValue.
            scorer.AddCriterion(new BooleanCriterion("Matches", 1.0)
            {
                ScoreForNullValue = 0.5,
                GetCritValue = o => ((Candidate)o).Flag
            });
            scorer.CalcScores(items);
            Assert.Equal(expected, items[0].Score, 6);
        }

        [Fact]
        public void CriterionCountsOnlyForTheItemsItHandles()
        {
            var items = new[] { new Candidate { Flag = true, Kind = "a" }, new Candidate { Flag = false, Kind = "b" } };
            var scorer = new Scorer<Candidate>();
            scorer.AddCriterion(new BooleanCriterion("Flag", 1.0));
            scorer.AddCriterion(new BooleanCriterion("OnlyA", 1.0)
            {
                HandleItem = o => ((Candidate)o).Kind == "a",
                GetCritValue = o => false
            });
            // For item 0, Flag true scores 1 and OnlyA scores 0, which average over both criteria
            // to 0.5. Item 1 scores 0 for Flag, and OnlyA does not handle it.
            scorer.CalcScores(items);
            Assert.Equal(0.5, items[0].Score, 6);
            Assert.Equal(0.0, items[1].Score, 6);
        }

        [Theory]
        // fixed bounds 10..20, values outside are clamped
        [InlineData(true, 15.0, 0.5)]
        [InlineData(true, 25.0, 1.0)]
        [InlineData(false, 12.0, 0.8)]
        [InlineData(false, 5.0, 1.0)]
        public void NumericCriterionWithFixedBounds(bool ascending, double size, double expected)
        {
            var items = new[] { new Image { Size = size } };
            var scorer = new Scorer<Image>();
            scorer.AddCriterion(new NumericCriterion("Size", 1.0, ascending) { Min = 10, Max = 20 });
            // Ascending, 15 gives (15 - 10) / 10 = 0.5, and 25 clamps to 20, giving 1. Descending
            // inverts the scale: 12 gives 1 - 0.2 = 0.8, and 5 clamps to 10, giving 1.
            scorer.CalcScores(items);
            Assert.Equal(expected, items[0].ScoreValue, 6);
        }

        [Fact]
        public void NumericCriterionComputesBoundsAndScoresNullAsSet()
        {
            var items = new[] { new Image { Size = 100 }, new Image { Size = 300 }, new Image { Size = null } };
            var scorer = new Scorer<Image>();
            scorer.AddCriterion(new NumericCriterion("Size", 1.0, false) { ScoreForNullValue = 0.3 });
            // With no Min and Max, the bounds come from the values 100 and 300. Descending then
            // gives 100 a score of 1 and 300 a score of 0, and the null size takes 0.3.
            scorer.CalcScores(items);
            Assert.Equal(new[] { 1.0, 0.0, 0.3 }, items.Select(i => Math.Round(i.ScoreValue, 6)));

            // scored again with other values: the bounds are those of the new values
            var others = new[] { new Image { Size = 1000 }, new Image { Size = 3000 } };
            scorer.CalcScores(others);
            Assert.Equal(new[] { 1.0, 0.0 }, others.Select(i => Math.Round(i.ScoreValue, 6)));
        }

        [Fact]
        public void ItemCriterionUnknownItemUsesScoreForItemNotFoundOrThrows()
        {
            var values = new Dictionary<string, double> { { "Album", 1.0 }, { "Single", 0.4 } };
            var items = new[] { new Candidate { Kind = "Single" }, new Candidate { Kind = "Bootleg" } };

            var scorer = new Scorer<Candidate>();
            // Single is in the table and scores 0.4. Bootleg is not in the table and takes
            // ScoreForItemNotFound.
            scorer.AddCriterion(new ItemCriterion<string>("Kind", 1.0, values) { ScoreForItemNotFound = 0.1 });
            scorer.CalcScores(items);
            Assert.Equal(0.4, items[0].Score, 6);
            Assert.Equal(0.1, items[1].Score, 6);

            var strict = new Scorer<Candidate>();
            strict.AddCriterion(new ItemCriterion<string>("Kind", 1.0, values));
            // Without ScoreForItemNotFound, an unknown value throws. Assert.Throws requires
            // exactly System.Exception, not a subclass.
            Assert.Throws<Exception>(() => strict.CalcScores(items));
        }
    }
}
