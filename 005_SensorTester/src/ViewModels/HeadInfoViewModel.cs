/*
 * Keeps a display tree of heads, their cameras and each camera's lasers, and updates the laser
 * entries from incoming profiles. Configure must run first. It rebuilds the tree and an index from
 * head ID, camera and laser to the laser item, and Update finds its item through that index.
 */
using CyreTo.Pinchot;
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;

namespace SensorTester.ViewModels
{
    public class HeadInfoViewModel : PropertyChangedBase
    {
        public IObservableCollection<HeadTreeViewItem> TopLevelItems { get; set; } = new BindableCollection<HeadTreeViewItem>();

        /// <summary>
        /// Holds the same laser items as the tree, so an Update lands on the item held in the tree
        /// without walking it.
        /// </summary>
        private Dictionary<(uint headId, Camera camera, Laser laser), LaserTreeViewItem> profileToItem = new Dictionary<(uint headId, Camera camera, Laser laser), LaserTreeViewItem>();

        public HeadInfoViewModel()
        {

        }

        public void Configure(IEnumerable<ScanHead> heads)
        {
            if (heads == null)
            {
                throw new ArgumentNullException(nameof(heads));
            }
            // Both are cleared, so a second call replaces the tree and index instead of adding to
            // them.
            TopLevelItems.Clear();
            profileToItem.Clear();
            foreach (ScanHead head in heads)
            {
                HeadTreeViewItem headItem = new HeadTreeViewItem()
                {
                    Id = head.ID
                };
                foreach (Camera scanHeadCamera in head.Cameras)
                {
                    CameraTreeViewItem camera = new CameraTreeViewItem
                    {
                        Name = scanHeadCamera
                    };
                    // Each laser in this camera's pairs gets one item. A repeated head, camera and
                    // laser key makes Add throw.
                    foreach (CameraLaserPair pair in head.CameraLaserPairs.Where(q => q.Camera == scanHeadCamera))
                    {
                        LaserTreeViewItem laser = new LaserTreeViewItem
                        {
                            Id = pair.Laser
                        };
                        profileToItem.Add((head.ID, scanHeadCamera, pair.Laser), laser);
                        camera.Lasers.Add(laser);
                    }
                    headItem.Cameras.Add(camera);
                }
                TopLevelItems.Add(headItem);
            }
        }

        public void Update(IProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }
            // The indexer throws KeyNotFoundException for a profile whose head, camera and laser
            // were not in the last Configure.
            LaserTreeViewItem item = profileToItem[(profile.ScanHeadID, profile.Camera, profile.Laser)];
            item.LaserOnTime = profile.LaserOnTimeUs;
            item.NumPoints = (int)profile.ValidPointCount;
        }
    }

    public class HeadTreeViewItem
    {
        public uint Id { get; set; }

        public IObservableCollection<CameraTreeViewItem> Cameras { get; } = new BindableCollection<CameraTreeViewItem>();

        /// <summary>
        /// Yields the cameras as plain objects, read afresh each time Items is enumerated.
        /// </summary>
        public IEnumerable<object> Items
        {
            get
            {
                foreach (CameraTreeViewItem camera in Cameras)
                {
                    yield return camera;
                }
            }
        }
    }

    public class CameraTreeViewItem
    {
        public Camera Name { get; set; }

        public IObservableCollection<LaserTreeViewItem> Lasers { get; } = new BindableCollection<LaserTreeViewItem>();

        /// <summary>
        /// Does the same for the lasers of this camera.
        /// </summary>
        public IEnumerable<object> Items
        {
            get
            {
                foreach (LaserTreeViewItem laser in Lasers)
                {
                    yield return laser;
                }
            }
        }
    }
}
