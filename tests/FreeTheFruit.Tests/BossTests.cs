// Issue 14: the rules the boss battle and the unlock-code rewards rest on, through the game's own classes.
using System;
using System.Collections.Generic;
using FreeTheFruit.Core;
using Xunit;

namespace FreeTheFruit.Tests
{
    public class BossTests
    {
        [Fact]
        public void EveryBossBattleIsAHealthLimitWithSkullsThatOnlyTheBossRoundSpawns()
        {
            var stages = new StagesData();
            stages.Restart();
            while (!stages.IsGameComplete)
            {
                var boss = stages.CurrentStage.BossBattleRules;
                Assert.Equal(LimitType.Health, boss.LimitType);
                Assert.Equal(ScoringMode.AnyTiles, boss.ScoringMode);
                Assert.True(boss.IsTileFromEnemySet(TileType.Skull));
                Assert.False(stages.CurrentStage.Round1Rules.IsTileFromEnemySet(TileType.Skull));
                Assert.Equal(MangoManActionType.SpawnRogue, boss.GetMangoManAction());
                Assert.True(boss.TimedAttackDamage > 0 && boss.TimedAttackDamage < boss.LimitValue);
                stages.LevelUp();
            }
        }

        [Fact]
        public void AWonBossBattleOpensTheNextStageAndTheLastOneCompletesTheGame()
        {
            var stages = new StagesData();
            stages.Restart();
            Assert.Equal("stage1", stages.CurrentStage.ID);
            stages.LevelUp();
            Assert.Equal("stage2", stages.CurrentStage.ID);
            Assert.Equal("stage1", stages.CompletedStages[0].ID);
            for (int i = 0; i < 4; i++) stages.LevelUp();
            Assert.False(stages.IsGameComplete);
            stages.LevelUp();
            Assert.True(stages.IsGameComplete);
            Assert.Equal("stage6", stages.CurrentStage.ID);
            Assert.Equal(6, stages.CompletedStages.Count);
        }

        [Fact]
        public void AnUnlockedRewardIsPendingUntilARoundActivatesItAndCodesAreTimeGated()
        {
            var codes = new UnlockCodeViewModel(new MemoryCache());
            string message;
            Assert.False(codes.Unlock("NOTACODE", out message));
            Assert.False(codes.HasUnlockCode);
            Assert.True(codes.Unlock(UnlockCodeViewModel.UnlockCodeValues[0].ToLower(), out message));
            Assert.Contains(codes.Current.Code, new[] { UnlockCodes.Supernovas, UnlockCodes.DoubleFruit });
            Assert.False(codes.Unlock(UnlockCodeViewModel.UnlockCodeValues[1], out message));
            codes.Activated();
            Assert.False(codes.HasUnlockCode);
            Assert.True(codes.UnlockedCodes[0].IsActivated);
        }

        sealed class MemoryCache : ICacheDataProvider
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();
            public bool HasKey(string key) => values.ContainsKey(key);
            public T Get<T>(string key) => values.TryGetValue(key, out var v) ? (T)v : default(T);
            public void Set<T>(string key, T value, DateTime expiresAt) => values[key] = value;
            public void Clear(string key) => values.Remove(key);
        }
    }
}
