 /*
  * Produces a square wave of 16-bit samples from a 32-bit phase accumulator: setting Frequency
  * turns hertz into a per-sample phase step, and each GetNextSample call picks a level from the
  * phase, then advances and wraps it.
  */
 using System;

 namespace DALSATIX.Scripting.Audio
 {
     class Oscillator
     {
         private readonly Int32 m_sampleRate;
         private Double m_frequency;
         private UInt32 m_phaseAngleIncrement;
         private UInt32 m_phaseAngle;

         public Oscillator(Int32 sampleRate)
         {
             this.m_phaseAngle = 0;
             this.m_sampleRate = sampleRate;
         }

         public Double Frequency
         {
             get { return this.m_frequency; }
             set
             {
                 this.m_frequency = value;
                 // For 441 Hz at 44100 the step is about 42,949,672; checked throws when frequency
                 // is negative or at least the sample rate.
                 this.m_phaseAngleIncrement = checked((UInt32) ((this.m_frequency * UInt32.MaxValue) / this.m_sampleRate));
             }
         }

         public Int16 GetNextSample()
         {
             // Output is low while the phase's top 16 bits stay below 32767, roughly the first
             // half-cycle.
             Int16 value = (checked((UInt16) (this.m_phaseAngle >> 16)) < Int16.MaxValue) ? Int16.MinValue : Int16.MaxValue;

             // The 64-bit sum detects wraparound.
             if (((UInt64) this.m_phaseAngle + this.m_phaseAngleIncrement) > UInt32.MaxValue)
             {
                 this.m_phaseAngle = checked((UInt32) ((UInt64) this.m_phaseAngle + this.m_phaseAngleIncrement - UInt32.MaxValue));
                 return value;
             }
             else
             {
                 this.m_phaseAngle += this.m_phaseAngleIncrement;
                 return value;
             }
         }
     }
 }
