/*
 * Checks the map control's icon catalogue, icon file naming and click hit testing through IconTab,
 * IconCatalog, MapObj and MapInfo. Each test builds its own objects, so no state is shared between
 * tests.
 */
using System.Collections.Generic;
using MapCtl;
using Xunit;

namespace NVR_Win.Tests
{
    public class MapTests
    {
        // The add-object dialog stores catalogue[type - 1].get_icon_id(type, combo index) and shows a
        // saved object's icon at IconTab.get_icon_idx(type, icon_id): every icon must come back as itself.
        [Fact]
        public void every_icon_id_round_trips_through_its_catalogue_position()
        {
            List<IconCatalog> catalogue = IconTab.initial_icon_catalog_list();
            foreach (IconEntry icon in IconTab.icons)
            {
                int idx = IconTab.get_icon_idx(icon.obj_type, icon.id);
                // The catalogue list is indexed by obj_type minus one, so the first object kind
                // sits at position 0.
                Assert.Equal(icon.id, catalogue[(int)icon.obj_type - 1].get_icon_id(icon.obj_type, idx));
            }
        }

        [Fact]
        public void icon_lookup_refuses_another_kind_a_position_past_the_end_and_an_unknown_kind()
        {
            IconCatalog dins = IconTab.initial_icon_catalog_list()[(int)IconTab.OBJ_TYPE.OBJ_DIN - 1];
            Assert.Equal(-1, dins.get_icon_id(IconTab.OBJ_TYPE.OBJ_CAM, 0));
            // icon_list.Count is one past the last valid combo position, so a lookup there must
            // give -1.
            Assert.Equal(-1, dins.get_icon_id(IconTab.OBJ_TYPE.OBJ_DIN, dins.icon_list.Count));
            // get_icon_idx must also give -1 for N_OBJ_TYPE instead of a position.
            Assert.Equal(-1, IconTab.get_icon_idx(IconTab.OBJ_TYPE.N_OBJ_TYPE, 0));
        }

        [Fact]
        public void icon_file_follows_alarm_state_then_colour()
        {
            MapObj obj = new MapObj { icon_id = 201 };
            Assert.Equal("tree_fire.png", obj.get_icon_path(false));
            Assert.Equal("tree_fire_1.png", obj.get_icon_path(true));
            // Setting status to 1 moves the alarm icon from the _1 file to the _2 file.
            obj.status = 1;
            Assert.Equal("tree_fire_2.png", obj.get_icon_path(true));
            // An icon_id with no entry in the icon table yields null rather than a file name.
            Assert.Null(new MapObj { icon_id = 999 }.get_icon_path(false));
        }

        // A click selects the first icon, in list order, whose rectangle (edges included) holds the point.
        [Fact]
        public void click_selects_the_first_icon_under_the_pointer()
        {
            MapInfo map = new MapInfo();
            Assert.Equal(-1, map.inside_obj_list(5, 5));
            map.add_obj(new MapObj { x = 100, y = 100, w = 26, h = 26 });
            map.add_obj(new MapObj { x = 10, y = 20, w = 26, h = 26 });
            map.add_obj(new MapObj { x = 30, y = 40, w = 26, h = 26 });
            // Object 1 spans x 10..36 and y 20..46, so its corner (10,46) hits. (33,43) also lies
            // inside object 2 (30..56, 40..66), and the earlier object 1 wins. (56,66) is object
            // 2's corner. 9.9 and 57 fall just outside the edges.
            Assert.Equal(1, map.inside_obj_list(10, 46));
            Assert.Equal(1, map.inside_obj_list(33, 43));
            Assert.Equal(2, map.inside_obj_list(56, 66));
            Assert.Equal(-1, map.inside_obj_list(9.9, 30));
            Assert.Equal(-1, map.inside_obj_list(57, 66));
        }
    }
}
