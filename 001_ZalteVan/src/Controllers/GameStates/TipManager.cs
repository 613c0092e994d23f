/*
 * Shows one randomly drawn gameplay tip as a list of text lines that other code renders and
 * closes. A single lazily created instance loads every tip string from the resources when it is
 * constructed. StartTip picks a tip, wraps it with the font measurer and frames it with a heading
 * and a closing hint. KillTip clears those lines, and IsRunning reports whether any are present.
 * Callers should check IsRunning before reading CurrentTipLines, because the list is null until
 * StartTip runs and again after KillTip.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.Properties;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.DORVADEX.XNA.Printing;

namespace ZalteVan.Controllers.GameStates
{
    public class TipManager
    {
        // Simple Singleton implementation.  While not threadsafe, that doesn't really matter for our game.
        private static TipManager _instance;

        /// <summary>
        /// The first access calls the private constructor, so the measurer is built from whatever
        /// FontManager.ReportFont holds at that moment. Later accesses return the same object.
        /// </summary>
        public static TipManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TipManager();
                }
                return _instance;
            }
        }


        public Texture2D Background { get; private set; }

        /// <summary>
        /// Null means no tip is open; IsRunning and KillTip both depend on this. While a tip is
        /// open, this holds the heading line, a blank line, the wrapped tip lines, another blank
        /// line and the closing hint.
        /// </summary>
        public List<string> CurrentTipLines { get; private set; }

        /// <summary>
        /// This is the pool StartTip draws from. Only the constructor adds to it, so its contents
        /// never change after the instance is created.
        /// </summary>
        private readonly List<string> TipList = new List<string>();

        /// <summary>
        /// It is set once in the constructor and used only by StartTip to split a tip into lines
        /// that fit the width.
        /// </summary>
        private readonly IFontMeasurer Measurer;

        /// <summary>
        /// The constructor is private, so the Instance getter is the only place a TipManager can be
        /// created.
        /// </summary>
        private TipManager()
        {
            Measurer = new FontMeasurer(FontManager.ReportFont);

            TipList.Add(Resources.TipManager_TipManager_Left_click_on_the_map_and_drag_the_mouse_to_move_the_camera_);
            TipList.Add(Resources.TipManager_TipManager_Right_click_on_the_map_and_drag_the_mouse_to_pivot_the_camera_);
            TipList.Add(Resources.TipManager_TipManager_Right_click_on_the_map_outside_of_a_movement_hex_to_pivot_the_moving_piece_toward_the_clicked_location_);

            TipList.Add(Resources.TipManager_TipManager_Hold_CTRL_when_you_right_click_to_move_an_infantry_squad_in_order_to_move_the_unit_cautiously_);
            TipList.Add(Resources.TipManager_TipManager_Use_CTRL___mouse_wheel_to_rotate_the_camera_left_and_right_);
            TipList.Add(Resources.TipManager_TipManager_Use_SHIFT___mouse_wheel_to_adjust_the_height_of_the_camera_above_the_ground_);
            TipList.Add(Resources.TipManager_TipManager_Use_ALT___mouse_wheel_to_adjust_the_view_angle_of_the_camera_);
            TipList.Add(Resources.TipManager_TipManager_Use_the_side_mouse_buttons_to_cycle_through_your_units_that_have_action_points__APs__remaining_);
            TipList.Add(Resources.TipManager_TipManager_Press_the_____and_____keys_to_cycle_through_your_units_that_have_action_points__APs__remaining_);
            TipList.Add(Resources.TipManager_TipManager_Use_CTRL___left_click_to_add_units_to_a_group_move_);

            TipList.Add(Resources.TipManager_TipManager_Press_ESCAPE_to_de_select_all_units_);
            TipList.Add(Resources.TipManager_TipManager_Press__v__to_toggle_the_display_of_all_units_on_and_off_);
            TipList.Add(Resources.TipManager_TipManager_Press__t__to_toggle_terrain_graphics_on_and_off_);
            TipList.Add(Resources.TipManager_TipManager_Press__i__to_toggle_the_interface_display_on_and_off_);
            TipList.Add(Resources.TipManager_TipManager_Press__n__to_toggle_unit_types_on_and_off_);
            TipList.Add(Resources.TipManager_TipManager_Press__c__to_convert_one_CAP_to_one_AP_for_the_active_unit_);
            TipList.Add(Resources.TipManager_TipManager_Press__b__to_convert_one_CAP_to_one_point_of_roll_bonus_);
            TipList.Add(Resources.TipManager_TipManager_Press_ENTER_to_chat_during_multiplayer_games_);
            TipList.Add(Resources.TipManager_TipManager_Press_SPACEBAR_to_skip_your_action_);
            TipList.Add(Resources.TipManager_TipManager_Press_TAB_to_center_the_camera_on_the_active_unit_);

            TipList.Add(Resources.TipManager_TipManager_Moving_cautiously_with_the_CTRL_key_negates_the__reckless_move__penalty__);
            TipList.Add(Resources.TipManager_TipManager_Mortars_have_spotters_that_are_two_hexes_away__Thus_you_can_hide_your_mortar_behind_cover_);
            TipList.Add(Resources.TipManager_TipManager_Mortar_Indirect_fire_costs_1_extra_AP_);
            TipList.Add(Resources.TipManager_TipManager_Remember_mortars_always_attack_a_unit_s_flank_regardless_of_the_facing_of_defender_);
            TipList.Add(Resources.TipManager_TipManager_Turreted_vehicles_can_fire_in_any_direction___It_costs__1AP_to_fire_outside_your_forward_arc_);
            TipList.Add(Resources.TipManager_TipManager_Firing_from_higher_ground_gives__1_to_attack_);
            TipList.Add(Resources.TipManager_TipManager_Firing_at_long_range_reduces_attack_strength_by_2_);
            TipList.Add(Resources.TipManager_TipManager_Close_combat_normally_adds__4_to_your_strength__MG_and_other_crew_weapons_are_at_a_disadvantage_in_close_combat__and_suffer_a__2_penalty_);
            TipList.Add(Resources.TipManager_TipManager_You_can_fire_at_empty_hexes_in_an_attempt_to_reveal_a_hidden_unit_);
            TipList.Add(Resources.TipManager_TipManager_Smoke_completely_blocks_line_of_sight_through_a_hex_for_one_turn__The_following_turn_it_adds__1_to_the_defense_for_defender_against_any_fire_that_passes_through_it_);

            TipList.Add(Resources.TipManager_TipManager_Tracked_vehicles_get_bonus_movement_in_clear_terrain__Trucks_however_only_get_bonus_movement_on_roads_);
            TipList.Add(Resources.TipManager_TipManager_Roads_negate_terrain_costs_for_all_units_);

            TipList.Add(Resources.TipManager_TipManager_When_moving__a_unit_may_pivot_in_any_direction__You_may_pivot_in_place_without_moving_for_1AP_);
        }

        public void LoadContent(ContentManager content)
        {
        }

        /// <summary>
        /// This reads the pool through Instance, which is the same object as this one because only
        /// the Instance getter ever constructs the class.
        /// </summary>
        private string GetTip()
        {
            return Instance.TipList.GetSingleRandom(FluffyRandGen.GetRandom());
        }

        public void StartTip()
        {
            // Each call replaces any open tip with a new list, with 400 passed as the wrapping
            // width. A repeated call may pick the same tip again.
            CurrentTipLines = Measurer.BreakIntoStringList(GetTip(), 400, "");

            // Both inserts go at index 0, so the heading inserted next ends up first, with the
            // blank line below it. For example, wrapped lines [a, b] become [heading, "", a, b],
            // and the two adds below then give [heading, "", a, b, "", close hint].
            CurrentTipLines.Insert(0, "");
            CurrentTipLines.Insert(0, "'Conflict of Heroes' Tip:");
            CurrentTipLines.Add("");
            CurrentTipLines.Add("Click to close tip window.");
        }

        public void KillTip()
        {
            // Setting the list to null is what closes the tip. After this, IsRunning returns false
            // and a caller must call StartTip again before reading CurrentTipLines.
            CurrentTipLines = null;
        }

        public bool IsRunning
        {
            get { return CurrentTipLines != null; }
        }
    }
}
