using System;
using System.Collections.Generic;
using NovelGeneralCreatorNS;
using NovelGeneralFactoryNS;
using NovelImageObjectNS;
using NovelQCDetIntrinsicSpatialNonLinearityActivityNS;
using Xunit;

namespace NovelQCDISL.Tests
{
    public class NovelQCDISLTests
    {
        [Fact]
        public void PluginCreatesItsActivityByNameAndNothingForAnUnknownName()
        {
            INovelGeneralCreator creator = new DllMain().CreateGFCreator();

            string strName = Assert.Single(creator.GFClassList);
            var activity = Assert.IsType<NovelQCDetIntrinsicSpatialNonLinearityActivity>(creator.CreateObject(strName));
            Assert.Equal(strName, activity.ActivityName);
            Assert.Null(creator.CreateObject("NovelQCDetIntrinsicUniformityActivity"));
        }

        [Fact]
        public void ProcessUnitReportsItsDetectorAndTheImagesIsotopeAndAcquisitionTime()
        {
            DateTime dtAcquisition = new DateTime(2026, 12, 1, 9, 30, 0);
            NovelInstance instX = new NovelInstance { RadionuclideName = "Tc-99m", AcquisitionDateTime = dtAcquisition };
            NovelInstance instY = new NovelInstance { RadionuclideName = "Tc-99m", AcquisitionDateTime = dtAcquisition.AddMinutes(5) };
            DISLProcessUnit processUnit = new DISLProcessUnit();

            processUnit.SetSpatialResolutionData(instX, instY, 2);

            Assert.Equal(2, processUnit.DislResults.nDetectorSn);
            Assert.Equal("Tc-99m", processUnit.DislResults.strIsotope);
            Assert.Equal(dtAcquisition, processUnit.DislResults.dtQC);
            processUnit.Release();
        }

        [Fact]
        public void CalculateRefusesWhileNoImagesAreSet()
        {
            DISLProcessUnit processUnit = new DISLProcessUnit();

            Assert.False(processUnit.Calculate());
            processUnit.Release();
        }
    }
}
