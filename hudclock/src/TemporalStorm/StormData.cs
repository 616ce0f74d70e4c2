namespace hudclock.src.TemporalStorm {
    /// <summary>
    /// Storm state snapshot; setters are internal, so only this assembly can change values.
    /// </summary>
    internal class StormData 
    { 
        public bool StormEnabled {get; internal set;}
        public bool NowActive {get; internal set;}
        /// <summary>
        /// Representation of the remaining days as double (half decimal).<br/>
        /// E.g:<br/>
        ///  - 3.05 equals 3 Days and 30 Minutes <br/>
        ///  - 5.0 equals 5 Days and 0 Minutes
        /// </summary>
        public double DaysLeft { get; internal set;}
    }
}
