/*
 * Builds tracking event payloads as JSON strings: each method passes JsonUtil.CreateEventJson its
 * own integer constant, an array of values and a parallel array of names of the same length. In
 * every method the first value is a 0 placeholder paired with the name "coreUserId", and every
 * caller-supplied value is paired with null. The methods keep no state.
 */
using King.GameClient;
using Newtonsoft.Json;

namespace King.GameClient
{
    public static class AutoCompletingBuilder
    {
        /// <summary>
        /// Caller arguments follow the leading placeholder in parameter order; adding or removing a
        /// value means adding or removing a name at the same position.
        /// </summary>
        public static string AppLiveOpsLiteProceed(
		string lolId,
		int accept)
        {
            return JsonUtil.CreateEventJson (41, new object[] {
			0,
			lolId,
			accept
		}, new object[] {
			"coreUserId",
			null,
			null
		});

            }

        public static string AppLiveOpsLiteCompleted(
		string lolId,
		int statusCode)
        {
            return JsonUtil.CreateEventJson (42, new object[] {
			0,
			lolId,
			statusCode
		}, new object[] {
			"coreUserId",
			null,
			null
		});

            }

        public static string PushMessageProcessed(
		string medium,
		string trackingType)
        {
            return JsonUtil.CreateEventJson (145, new object[] {
			0,
			medium,
			trackingType
		}, new object[] {
			"coreUserId",
			null,
			null
		});

            }

        public static string PushMessageProcessed2(
		string medium,
		string trackingType,
		string messageId)
        {
            return JsonUtil.CreateEventJson (162, new object[] {
			0,
			medium,
			trackingType,
			messageId
		}, new object[] {
			"coreUserId",
			null,
			null,
			null
		});

            }

        /// <summary>
        /// Here the second slot is a string.Empty placeholder paired with "installId", so this
        /// method and the next carry two named placeholders before the caller's values.
        /// </summary>
        public static string CandyCrushLiveOpsGameStart(
		int levelId,
		long gameRoundId,
		long seed,
		string liveOpUID)
        {
            return JsonUtil.CreateEventJson (17064, new object[] {
			0,
			string.Empty,
			levelId,
			gameRoundId,
			seed,
			liveOpUID
		}, new object[] {
			"coreUserId",
			"installId",
			null,
			null,
			null,
			null
		});

            }

        /// <summary>
        /// Ten caller values follow the two placeholders, matching the ten nulls after the two
        /// names.
        /// </summary>
        public static string CandyCrushLiveOpsGameEnd(
		int levelId,
		long score,
		int stars,
		int gameEndReason,
		int timeLeftPercent,
		int movesInit,
		int movesMade,
		int movesLeft,
		long gameRoundId,
		string liveOpUID)
        {
            return JsonUtil.CreateEventJson (17065, new object[] {
			0,
			string.Empty,
			levelId,
			score,
			stars,
			gameEndReason,
			timeLeftPercent,
			movesInit,
			movesMade,
			movesLeft,
			gameRoundId,
			liveOpUID
		}, new object[] {
			"coreUserId",
			"installId",
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null
		});

            }

        /// <summary>
        /// From here on the install id is a parameter sent last and paired with null, and no
        /// "installId" name appears.
        /// </summary>
        public static string BonsaiFameChanged(
		long clientTimestamp,
		int fameEarned,
		int famePoints,
		int fameLevel,
		int reason,
		int areaId,
		int details,
		string installId)
        {
            return JsonUtil.CreateEventJson (390000, new object[] {
			0,
			clientTimestamp,
			fameEarned,
			famePoints,
			fameLevel,
			reason,
			areaId,
			details,
			installId
		}, new object[] {
			"coreUserId",
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null
		});

            }

        public static string BonsaiBuildingTier(
		long clientTimestamp,
		int areaId,
		int tier,
		int famePoints,
		int fameLevel,
		string installId)
        {
            return JsonUtil.CreateEventJson (390001, new object[] {
			0,
			clientTimestamp,
			areaId,
			tier,
			famePoints,
			fameLevel,
			installId
		}, new object[] {
			"coreUserId",
			null,
			null,
			null,
			null,
			null,
			null
		});

            }

        /// <summary>
        /// The three goods come as id and amount pairs in order, so each amount sits right after
        /// its goods id.
        /// </summary>
        public static string BonsaiOrderGenerated(
		long clientTimestamp,
		int orderId,
		int difficulty,
		int goodsId1,
		int amount1,
		int goodsId2,
		int amount2,
		int goodsId3,
		int amount3,
		int famePoints,
		int fameLevel,
		string installId)
        {
            return JsonUtil.CreateEventJson (390002, new object[] {
			0,
			clientTimestamp,
			orderId,
			difficulty,
			goodsId1,
			amount1,
			goodsId2,
			amount2,
			goodsId3,
			amount3,
			famePoints,
			fameLevel,
			installId
		}, new object[] {
			"coreUserId",
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null
		});

            }

        /// <summary>
        /// Same layout as the generated-order payload except closedType, inserted between orderId
        /// and difficulty, which shifts every later value by one slot.
        /// </summary>
        public static string BonsaiOrderComplete(
		long clientTimestamp,
		int orderId,
		int closedType,
		int difficulty,
		int goodsId1,
		int amount1,
		int goodsId2,
		int amount2,
		int goodsId3,
		int amount3,
		int famePoints,
		int fameLevel,
		string installId)
        {
            return JsonUtil.CreateEventJson (390003, new object[] {
			0,
			clientTimestamp,
			orderId,
			closedType,
			difficulty,
			goodsId1,
			amount1,
			goodsId2,
			amount2,
			goodsId3,
			amount3,
			famePoints,
			fameLevel,
			installId
		}, new object[] {
			"coreUserId",
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null
		});

            }

    }
}
