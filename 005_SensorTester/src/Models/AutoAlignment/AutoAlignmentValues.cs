using CyreTo.Pinchot;
using Newtonsoft.Json;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SensorTester.Models.AutoAlignment
{

    /// <summary>
    /// The values needed to implement an algorithm that corrects for misalignments between the target and the ScanHead
    /// </summary>
    public class AutoAlignmentValues : Caliburn.Micro.PropertyChangedBase
    {
        /// <summary>
        /// The value of the shift in the x direction in mm
        /// </summary>
        [JsonProperty("ShiftX")]
        public double X
        {
            get { return shiftX; }
            set
            {
                shiftX = value;
                NotifyOfPropertyChange(() => X);
            }
        }

        private double shiftX;

        /// <summary>
        /// The value of the shift in the y direction in mm
        /// </summary>
        [JsonProperty("ShiftY")]
        public double Y { 
            get { return shiftY; } 
            set 
            {
                shiftY = value;
                NotifyOfPropertyChange(() => Y);
            } 
        }
        private double shiftY;

        /// <summary>
        /// The value of the shift done by rotation in degrees
        /// </summary>
        [JsonProperty("Roll")]
        public double Roll { 
            get { return roll; }
            set 
            {
                roll = value;
                NotifyOfPropertyChange(() => Roll);
            } 
        }
        private double roll;

        /// <summary>
        /// The orientation of the ScanHead
        /// </summary>
        [JsonProperty("Orientation")]
        public ScanHeadOrientation Orientation
        {
            get { return orientation; }
            set
            {
                orientation  = value;
                NotifyOfPropertyChange(() => Orientation);
            }
        }

        private ScanHeadOrientation orientation;

        /// <summary>
        /// The current error of the alignment.
        /// </summary>
        [JsonIgnore]
        public double Error
        {
            get { return error; }
            set
            {
                error = value;
                NotifyOfPropertyChange(() => Error);
            }
        }
        private double error;

        /// <summary>
        /// The Center of rotation for the alignment currently set on this object.
        /// </summary>
        public Point2D RotationCenter { get; set; }

        /// <summary>
        /// The number of degrees in one radian.
        /// </summary>
        private const double RHO = 57.29577951308232; // 1.0 radians = 57.29577951308232 degrees

        /// <summary>
        /// Construct an auto alignment value object with the specified shifts and roll.
        /// </summary>
        /// <param name="x"> The value of the shift in the x direction.</param>
        /// <param name="y"> The value of the shift in the y direction.</param>
        /// <param name="roll"> The value of the shift done by rotation.</param>
        public AutoAlignmentValues(double x, double y, double roll)
        {
            X = x;
            Y = y;
            Roll = roll;
        }


        /// <summary>
        /// Construct an auto alignment value object.
        /// </summary>
        public AutoAlignmentValues()
        {

        }

        /// <summary>
        /// Update this objects shift and Roll values for a rotation of X by theta radians.
        /// </summary>
        /// <param name="thetaDelta"> The radians of rotation to add.</param>
        /// <param name="centerX"> The x component of the center of rotation.</param>
        /// <param name="centerY"> The y component of the center of rotation.</param>
        public void ChangeRollAboutPoint(double thetaDelta, double centerX, double centerY)
        {
            // Roll is kept in degrees while thetaDelta is in radians, so it is converted here. The
            // shift is then rotated by the same angle about (centerX, centerY).
            Roll += thetaDelta * RHO;
            // The old shift is copied first because the X setter runs before Y is computed, and
            // the Y formula needs the X from before the rotation. Example: X=1, Y=0, center (0,0),
            // thetaDelta = pi/2 gives X=0, Y=1 and raises Roll by 90.
            double prevX = X, prevY = Y;
            double sinTheta, cosTheta;
            sinTheta = Math.Sin(thetaDelta);
            cosTheta = Math.Cos(thetaDelta);
            X = prevX * cosTheta - prevY * sinTheta + centerX * (1 - cosTheta) + centerY * sinTheta;
            Y = prevX * sinTheta + prevY * cosTheta + centerY * (1 - cosTheta) - centerX * sinTheta;
           
        }

        /// <summary>
        /// Apply this alignment to a list of points.
        /// </summary>
        /// <param name="p"> The profile to apply this current alignment to.</param>
        /// <returns> IEnumerable of ScatterPoints with the alignment applied to p</returns>
        public IEnumerable<ScatterPoint> ApplyAlignment(IProfile p)
        {
            // Roll is stored in degrees, but Math.Cos and Math.Sin need radians.
            double cos = Math.Cos(Roll / RHO);
            double sin = Math.Sin(Roll / RHO);
            // With the cable upstream, the profile X axis is mirrored before rotation.
            int sign = Orientation == ScanHeadOrientation.CableIsUpstream ? -1 : 1;
            //rotate and scale every point in the profile.

            List<ScatterPoint> ret = new List<ScatterPoint>();

            // A null profile yields an empty list. Points are scaled by 1/1000 and rotated, then
            // the shift is added, so X and Y are in the scaled units. Example: Roll 90, sign 1,
            // zero shift maps (1000, 0) to about (0, 1).
            foreach(Point2D pt in p?.GetValidXYPoints() ?? Enumerable.Empty<Point2D>())
            {
                double x = ((pt.X / 1000f) * cos * sign) - ((pt.Y / 1000f) * sin) + X;
                double y =  ((pt.X / 1000f) * sin * sign) + ((pt.Y / 1000f) * cos) + Y;
                // Every marker has size 3, and brightness becomes the point's value for colouring.
                ret.Add(new ScatterPoint(x, y, 3d, pt.Brightness, null));
            }

            return ret;
        }

        /// <summary>
        /// Apply this alignment to a list of points.
        /// </summary>
        /// <param name="profiles"> The profiles to apply this current alignment to.</param>
        /// <returns> A dictionary of points with the alignment applied to each profile</returns>
        internal Dictionary<CameraLaserPair, IEnumerable<Point2D>> ApplyAlignmentToProfiles(Dictionary<CameraLaserPair, IProfile> profiles)
        {
            if (profiles == null)
            {
                throw new ArgumentNullException(nameof(profiles));
            }

            Dictionary<CameraLaserPair, IEnumerable<Point2D>> ret = new Dictionary<CameraLaserPair, IEnumerable<Point2D>>();

            foreach (KeyValuePair<CameraLaserPair, IProfile> p in profiles)
            {

                // This must apply the same transform as ApplyAlignment, because the fit is scored
                // with this method and the plot is drawn with the other. A null profile value is
                // not skipped here.
                double cos = Math.Cos(Roll / RHO);
                double sin = Math.Sin(Roll / RHO);
                int sign = Orientation == ScanHeadOrientation.CableIsUpstream ? -1 : 1;
                //rotate and scale every point in the profile.

                List<Point2D> profilePoints = new List<Point2D>();

                foreach (Point2D pt in p.Value.GetValidXYPoints())
                {
                    double x = ((pt.X / 1000f) * cos * sign) - ((pt.Y / 1000f) * sin) + X;
                    double y = ((pt.X / 1000f) * sin * sign) + ((pt.Y / 1000f) * cos) + Y;

                    profilePoints.Add(new Point2D(x, y, pt.Brightness));
                }

                ret.Add(p.Key, profilePoints);
            }

                return ret;
        }

        /// <summary>
        /// Adjust the X bias to correct for the current alignment error.
        /// </summary>
        /// <param name="profiles"> The points from a single profile.</param>
        /// <param name="fixture"> The alignment features.</param>
        /// <returns> The residual error after alignment.</returns>
        internal double AlignPosition(Dictionary<CameraLaserPair, IProfile> profiles, AlignmentFixture fixture)
        {
            if (fixture == null)
            {
                throw new ArgumentNullException(nameof(fixture));
            }

            // This is the initial step for each variable, indexed as in AdjustVariable: Y shift, X
            // shift, then roll in radians (0.1 rad is about 5.7 degrees). A step grows by 1.5 on
            // success and halves on failure.
            double[] maxAdj = new double[3] { 0.2, 0.2, 0.1 };
            // This must be set before any roll step, since AdjustVariable rotates about it.
            RotationCenter = fixture.Center();
            double minError = fixture.GetError(ApplyAlignmentToProfiles(profiles).SelectMany(q=> q.Value).ToArray());

            // With a starting error of double.MaxValue the search is skipped and 0 is returned
            // with the alignment unchanged, so 0 does not by itself mean a perfect fit.
            if (minError == double.MaxValue)
            {
                return 0;
            }

            // This runs a fixed 100 passes of coordinate descent, with no early exit on
            // convergence.
            for (int iter = 0; iter < 100; iter++)
            {
                for (int paramIndex = 0; paramIndex < maxAdj.Length; paramIndex++)
                {
                    if (maxAdj[paramIndex] == 0) { continue; }

                    //adjust X shift
                    double errorPlus = double.NaN, errorMinus = double.NaN;
                    bool madeChange = false;

                    bool outOfBounds = false;
            
                    // Keep stepping in the positive direction while the error does not rise. An
                    // equal error counts as progress.
                    while (!outOfBounds)
                    {

                        //test the current direction
                        AdjustVariable(paramIndex, maxAdj[paramIndex]);
                        // On a NaN or infinite error the method returns NaN at once, leaving this
                        // trial step applied.
                        errorPlus = fixture.GetError(ApplyAlignmentToProfiles(profiles).SelectMany(q => q.Value).ToArray());

                        //check to make sure nothing weird happened.
                        if (double.IsNaN(errorPlus) || double.IsInfinity(errorPlus)) { return double.NaN; }

                        // if error decreased, increase adjustment and loop
                        if (errorPlus <= minError)
                        {
                            madeChange = true;
                            maxAdj[paramIndex] *= 1.5;
                            minError = errorPlus;
                        }
                        else //error increased, decrease adjustment and test other direction
                        {
                            // The step is undone at its current size before halving. Swapping
                            // these two lines would undo only half of it.
                            AdjustVariable(paramIndex, -maxAdj[paramIndex]);
                            maxAdj[paramIndex] *= 0.5;
                            outOfBounds = true;
                        }
                    }

                    outOfBounds = false;
                    // Same walk in the negative direction, starting from the halved step.
                    while (!outOfBounds)
                    {
                        //adjust the shift the other direction
                        AdjustVariable(paramIndex, -maxAdj[paramIndex]);
                        errorMinus = fixture.GetError(ApplyAlignmentToProfiles(profiles).SelectMany(q => q.Value).ToArray());

                        //check to make sure nothing weird happened.
                        if (double.IsNaN(errorMinus) || double.IsInfinity(errorMinus)) { return double.NaN; }

                        //if the error decreased increase the step size.
                        if (errorMinus <= minError)
                        {
                            madeChange = true;
                            maxAdj[paramIndex] *= 1.5;
                            minError = errorMinus;
                        }
                        else//if the error increased, set the point back to the origin and lower the bounds
                        {
                            // As above, the step is undone before halving.
                            AdjustVariable(paramIndex, maxAdj[paramIndex]);
                            maxAdj[paramIndex] *= 0.5;
                            outOfBounds = true;
                        }
                    }

                    // Neither direction helped. By now the step has been halved twice: +s was
                    // tried, then -s/2, and maxAdj is s/4. The sum minus twice the minimum is a
                    // second difference. If it is below a twentieth of the error, the valley is
                    // treated as shallow: the step doubles to s/2 and the variable moves s/4
                    // toward the lower side. Example: s=0.2 tries +0.2 and -0.1, then moves 0.05.
                    if (!madeChange)
                    {
                        //is the error BEHIND an incresed X shift or a decreased X shift
                        if (((errorPlus + errorMinus) - (2 * minError)) < (minError / 20))
                        {
                            maxAdj[paramIndex] *= 2;
                            if (errorPlus < errorMinus)
                            {
                                AdjustVariable(paramIndex, maxAdj[paramIndex] / 2);
                            }
                            else
                            {
                                AdjustVariable(paramIndex, -maxAdj[paramIndex] / 2);
                            }

                            // The new error is accepted even if it is higher than before.
                            minError = fixture.GetError(ApplyAlignmentToProfiles(profiles).SelectMany(q => q.Value).ToArray());
                            if (double.IsNaN(minError) || double.IsInfinity(minError)) { return double.NaN; }
                        }
                        else//the error reached the absolute min and no action needs to be taken.
                        {
                            maxAdj[paramIndex] *= 0.5;
                        }
                    }
                }

            }
            return fixture.GetError(ApplyAlignmentToProfiles(profiles).SelectMany(q => q.Value).ToArray());
        }

        /// <summary>
        /// Rotate about the correct point.
        /// </summary>
        /// <param name="i"> indentifies which varriable to adjust.</param>
        /// <param name="step"> The amount to adjust the variable</param>
        private void AdjustVariable(int i, double step)
        {
            // Index 0 is Y, 1 is X, and 2 is roll in radians about RotationCenter. Any other index
            // changes nothing.
            switch (i)
            {
                case 0:
                    Y += step;
                    break;
                case 1:
                    X += step;
                    break;
                case 2:
                    ChangeRollAboutPoint(step, RotationCenter.X, RotationCenter.Y);
                    break;
            }
        }
    }
}
