/*
 * Parses a comma-separated code value of exactly eight fields into moving-tile settings. The
 * fields are tile type, X move, Y move, seconds, curve, timeline start, loop delay and start
 * delay. Any other field count keeps the defaults and leaves Valid false. A bad number throws, and
 * a null value throws at Split.
 */
namespace RenbeTec.GridSystems.Sprites {
    using System;
    using System.Globalization;

    public struct MovingTileParameters
    {
        public string CodeValue;
        public string TileType;
        public int MoveX;
        public int MoveY;
        public float SecondsToMove;
        public float LoopDelay;    // Moving started after delay amount
        public float StartDelay;    // Starts to move after delay
        public double TimelineStart;
        public double PowerCurve;
        public bool Valid;

        public MovingTileParameters(string codeValue)
        {
            // Gives every field a value first, so StartDelay stays zero unless it is parsed.
            this = default(MovingTileParameters);
            TileType = string.Empty;
            MoveX = MoveY = 0;
            SecondsToMove = 1.0f;
            LoopDelay = 0.0f;
            TimelineStart = 0;
            PowerCurve = 1.0f;
            Valid = false;

            CodeValue = codeValue;
            string[] param = codeValue.Split(',');
            if (param.Length == 8)
            {
                TileType = param[0];
                MoveX = int.Parse(param[1]);
                MoveY = int.Parse(param[2]);
                SecondsToMove = float.Parse(param[3], CultureInfo.InvariantCulture);
                // The letters map case-sensitively to exponents 1, 2 and 3; any other text is
                // parsed as a number.
                if (param[4]=="L")
                {
                    PowerCurve = 1.0f;
                }
                else if (param[4]=="S")
                {
                    PowerCurve = 2.0f;
                }
                else if (param[4]=="C")
                {
                    PowerCurve = 3.0f;
                }
                else
                {
                    PowerCurve = double.Parse(param[4], CultureInfo.InvariantCulture);
                }
                TimelineStart = double.Parse(param[5], CultureInfo.InvariantCulture);
                LoopDelay = float.Parse(param[6], CultureInfo.InvariantCulture);
                StartDelay = float.Parse(param[7], CultureInfo.InvariantCulture);
                Valid = true;
            }
        }

        /// <summary>
        /// The curve is written as a number, so "S" comes back as 2. CodeValue and Valid are left
        /// out.
        /// </summary>
        public override string ToString()
        {
            // Build a string with detailed info about all parameters
            return String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6},{7}", TileType, MoveX, MoveY,
                SecondsToMove, PowerCurve, TimelineStart, LoopDelay, StartDelay);
        }
    }
}
